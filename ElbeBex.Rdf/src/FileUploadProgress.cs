/*
 * Immutable progress report holding a step number, the total number of steps and a text message,
 * all fixed at construction.
 */
namespace ElbeBex.Rdf
{
    public class FileUploadProgress
    {
        public FileUploadProgress(int action, int maxActions, string message)
        {
            Action = action;
            MaxActions = maxActions;
            Message = message;
        }

        public int Action { get; private set; }
        public int MaxActions { get; private set; }
        public string Message { get; private set; }
    }
}
