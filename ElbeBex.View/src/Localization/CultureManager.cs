using System.Globalization;
using System.Threading;

namespace ElbeBex.View.Localization
{
    /// <summary>
    /// Культура интерфейса приложения: задает культуру текущего потока и потоков, создаваемых позже, и
    /// культуру ресурсов сборки.
    /// </summary>
    public static class CultureManager
    {
        private static CultureInfo _uiCulture;

        public static CultureInfo UICulture
        {
            get { return _uiCulture ?? Thread.CurrentThread.CurrentUICulture; }
            set
            {
                _uiCulture = value;
                // The same object becomes the formatting culture too, so changes made to it after
                // it is set (the decimal separator) apply to formatting.
                Thread.CurrentThread.CurrentUICulture = value;
                Thread.CurrentThread.CurrentCulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentCulture = value;
                Properties.Resources.Culture = value;
                RS.Culture = value;
            }
        }
    }
}
