/*
 * Turns a title template into display text by interpolating it against a string context; the
 * optional log is passed on to the interpolator.
 */
using System;

using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Libs;
using Tormeno.Net.Gears;


namespace Tormeno.Net.Desc.DSL.Symbol
{
    public static class SymbolNodeExtension
    {
        static public String makeDisplayText(String template, iContext<String> ctx, iExceptionLog<Exception> el = null)
        {
            return StringInterpolator.interpolate(template, new Resolver(ctx), el);
        }
        
        private class Resolver : iInterpolatorContext
        {
            private iContext<String> context;

            public Resolver(iContext<String> ctx)
            {
                context = ctx;
            }

            public iInterpolatorContext Parent { get { return null; } set { } }
            public bool tryResolve(String name, out String result)
            {
                result = null;
                if (String.IsNullOrEmpty(name)) return false;
                // A placeholder may carry a fallback after '='. The context value for the part
                // before '=' wins, then the fallback; for example, "vid=0" gives the context's
                // vid, or "0" when vid is absent.
                var parts = name.Split('=');
                if (context.tryGet(parts[0], out result)) return true;
                if (parts.Length > 1)
                {
                    result = parts[1];
                    return true;
                }
                // With no value and no fallback, the placeholder's own name is used, so every
                // non-empty name resolves.
                result = name;
                return true;
            }
        }

    }
}
