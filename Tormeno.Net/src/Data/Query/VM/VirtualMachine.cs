/*
 * Wraps an API object in an ApiBinding, scanning the object's public methods for MethodIDAttribute
 * ids.
 */
using Tormeno.Net.Libs;
using System;


namespace Tormeno.Net.Data.Query.VM
{
    /// <summary>
    /// Tags an API method with the integer id that calls use to select it.
    /// </summary>
    public class MethodIDAttribute : Attribute
    {
        public MethodIDAttribute(int id) => this.ID = id;
        public int ID { get; }
    }

    /// <summary>
    /// Выполняет вызовы из Query на платформе .net.
    /// </summary>
    public class ApiBinding : iBinding
    {
        public ApiBinding(iAPI api)
        {
            this.API = api;
        }

        public iAPI API { get; }


        public void call(int method_id, iApiContext ctx)
        {
            throw new NotImplementedException();
        }

        public void addMethod(int method_id, Invocator inv)
        {
        }
    }


    /// <summary>
    /// Фабрика Binding-объектов (которые вызывают API)
    /// Фабрика держит только поиск API-обработчиков, дальше все работает
    /// само
    /// </summary>
    public class BindingFactory
    {
        static public iBinding build(iAPI api)
        {
            var b = new ApiBinding(api);

            // GetMethods lists only the public methods of the runtime type, inherited ones
            // included, so non-public methods are never scanned.
            foreach (var m in api.GetType().GetMethods())
            {
                // Inherited attributes count too; when several are present, only the first is
                // read.
                var a = m.GetCustomAttributes(typeof(MethodIDAttribute), true);
                if (a.Length == 0)
                    continue;

                var executor_id = (a[0] as MethodIDAttribute).ID;
                bool ISFUNC = (m.ReturnType == typeof(void));
            }

            return b;
        }
    }
}
