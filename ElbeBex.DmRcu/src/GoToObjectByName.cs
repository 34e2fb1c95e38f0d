/*
 * Event carrying an object name, bubbled with a selected problem's owner name.
 */
namespace ElbeBex.DmRcu
{
    public class GoToObjectByName
    {
        public GoToObjectByName(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
