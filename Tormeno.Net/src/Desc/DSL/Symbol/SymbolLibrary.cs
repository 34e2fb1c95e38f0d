/*
 * Collects the symbols found in a device library, keyed by name, and logs problems instead of
 * throwing them. The constructor scans the database with an observer that remembers the current
 * interface. The observer passes each struct type carrying a symbol name attribute to add, which
 * builds the symbol, drops ignored ones and logs duplicates. After the scan, every validable
 * symbol is validated into the same log.
 */
using System;
using System.Collections.Generic;

using Tormeno.Net.Libs;


// софтовые библиотеки с символами.

namespace Tormeno.Net.Desc.DSL.Symbol
{
    public class SymbolLibrary: iExceptionLogger<Exception>
    {
        private readonly Dictionary<String, iSymbol> symbols = new Dictionary<String, iSymbol>();

        public SymbolLibrary(iDeviceLibrary lib)
        {
            // Created before init because symbols built during the scan log through
            // Library.ExceptionLog.
            ExceptionLog = new ExceptionLog();
            DeviceLibrary = lib;
            init();
            // Assigned only after init, so Aliases is null while symbols are being built and
            // validated.
            Aliases = new AliasLibrary(this);
        }

        public iDeviceLibrary DeviceLibrary { get; }
        public iExceptionLog<Exception> ExceptionLog { get; }
        public AliasLibrary Aliases { get; }


        public void add(iSymbol sym) 
        {
            if (sym == null) throw new ArgumentNullException("sym");
            // Dictionary.Add throws on a null name or on a name that is already present.
            symbols.Add(sym.Name, sym);
        }

        public iSymbol getSymbol(String name) 
        {
            iSymbol res;
            if(symbols.TryGetValue(name, out res)) return res;
            return null;
        }

        public IEnumerable<iSymbol> Symbols { get { return symbols.Values; } }

        public int SymbolsCount { get { return symbols.Count; } }

        private void init() 
        {
            DatabaseScanner.rescan(DeviceLibrary, new Observer( (iInterface ifc, StructType type) => {add(ifc, type); } ));
            foreach (var sym in symbols.Values)
            {
                // A validation that throws is logged, and the loop moves on to the next symbol.
                try {((sym as iValidable<iSymbol, Exception>))?.validate(sym, ExceptionLog); }
                catch (Exception ex) { ExceptionLog.addException(ex); }
            }
        }

        private void add(iInterface ifc, StructType type)
        {
            try
            {
                Symbol s = new Symbol(this, ifc, type);
                // Ignored symbols are built but never added, so they also skip the duplicate
                // check.
                if (!s.Feature.contains(eSymbolFeature.Ignore))
                {
                    var ext_symbol = getSymbol(s.Name);
                    // On a duplicate name the first symbol stays and the later one is reported
                    // with both interface names. A symbol with no name reaches getSymbol(null);
                    // the dictionary lookup then throws, and the generic catch below logs it.
                    if (ext_symbol != null) throw new SymbolException(ifc,
                              String.Format("Символ с именем '{0} уже существует в библиотеке. "
                                + "Дубликат объявлен в интерфейсе '{1}', оригинал в интерефейсе '{2}'.", s.Name, ifc.Name, ext_symbol.HostInterface.Name))
                                      { Desc = type };
                    add(s);
                }
            }
            catch (SymbolException e)
            {
                ExceptionLog.addException(e);
            }
            catch (Exception e)
            {
                ExceptionLog.addException(new SymbolException(ifc, "Что-то пошло не так!", e) { Desc = type });
            }
        }

        private class Observer : iDatabaseVisitor
        {
            public Observer(Action<iInterface, StructType> adder)
            {
                Callback = adder;
            }

            public Action<iInterface, StructType> Callback { get; set; }

            /// <summary>
            /// Set by visit(iInterface) and read by visit(iType), so each type is credited to the
            /// interface visited most recently.
            /// </summary>
            private iInterface _interface;

            // methods
            public void begin() { }

            public void complete() { }

            public void visit(iType t)
            {
                if (t.MetaType != eMetaType.Struct)
                    return;

                if (t.Attributes[SymbolNameAttr.cName] == null)
                    return;

                Callback(_interface, t as StructType);
            }

            public bool visit(iDevice dev)
            {
                return true;
            }

            public bool visit(iInterface ifc)
            {
                _interface = ifc;
                return true;
            }

            public void visit(iMethod mtd) { }
            public void visit(iProperty prop) { }
            public void visit(iEvent eve) { }
            public void visit(iDefine t) { }
        }
    }
}
