/*
 * Process-wide holder for the localization service, created on first access to Instance. Until
 * registerService is called it serves a fallback that localizes nothing.
 */
using System;
namespace Tormeno.Net.Desc{

// -----------------------------------------------------------------

public class LocalizationServiceLocator
{
    private class FallbackService : iLocalizationService
    {
        /// <summary>
        /// Reports every key as untranslated: false with a null value.
        /// </summary>
        public bool localize( string key,  out string value)
        {
            value = null;
            return false;
        }
    }

    static LocalizationServiceLocator instance;
    private iLocalizationService service = new FallbackService();

    public static LocalizationServiceLocator Instance
    {
        get
        {
            if ( instance  == null)
            {
                return instance = new LocalizationServiceLocator();
            }
            return instance;
        }
    }

    private LocalizationServiceLocator() { }

    public iLocalizationService getService()
    {
        return service;
    }

    public void registerService( iLocalizationService  svc)
    {
        // Null is rejected so that getService never returns null.
        if ( svc == null) throw new ArgumentNullException("service");

        service = svc;
    }
}

// -----------------------------------------------------------------
}
