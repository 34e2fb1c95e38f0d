/*
 * Exposes a driver's properties and methods to dynamic code. Reading a member reads the driver
 * property of that name and wraps the result in a DynamicInstance. Writing a member accepts only a
 * DynamicInstance, whose wrapped Instance is written back. Invoking a member calls the driver
 * method with no argument or with one DynamicInstance. CreateMethodArgs and CreatePropertyValue
 * return driver-built values that can be filled through dynamic members before these calls. Every
 * driver task is waited on with Wait, which blocks the calling thread.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class DynamicInterface : DynamicObject, IDisposable
    {
        private readonly IUrbDriver _driver;

        public DynamicInterface(IUrbDriver driver)
        {
            _driver = driver;
        }

        public DynamicInstance CreateMethodArgs(string methodName)
        {
            return new DynamicInstance(_driver.Method(methodName).CreateArgs());
        }

        public DynamicInstance CreatePropertyValue(string propertyName)
        {
            return new DynamicInstance(_driver.Property(propertyName).CreateValue());
        }

        #region Overloaded methods

        /// <summary>
        /// Try to get (read)
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // No check is made against Properties; the driver is asked for any name, and the read
            // always reports success. A failing read surfaces from Wait as an AggregateException.
            Task<Instance> read = _driver.Property(binder.Name).Read();
            read.Wait();
            result = new DynamicInstance(read.Result);
            return true;
        }

        /// <summary>
        /// Write
        /// </summary>
        /// <param name="binder"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // A plain int or string returns false here, so the assignment throws. Scalars have to
            // be wrapped first, for example through CreatePropertyValue.
            var iw = value as DynamicInstance;
            if (null == iw) return false;
            _driver.Property(binder.Name).Write(iw._instance).Wait();
            return true;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = null;
            // An unknown method name returns false, so the call fails at run time.
            if (_driver.Methods.Contains(binder.Name) == false) return false;

            var value = _driver.Method(binder.Name);
            if (args.Length == 0)
            {
                var task = value.Call(null);
                task.Wait();
                // A null task result leaves result null but still reports success, so a call that
                // returns nothing yields null.
                if (task.Result == null)
                {
                    return true;
                }
                result = new DynamicInstance(task.Result);
                return true;

            }

            // The exact type test excludes subclasses. Any other argument shape, such as two
            // arguments or one plain value, goes to base, which returns false.
            if (args.Length == 1 && args[0].GetType() == typeof(DynamicInstance))
            {
                var tmp = (DynamicInstance)args[0];
                var task = value.Call(tmp._instance);
                task.Wait();
                if (task.Result == null)
                {
                    return true;
                }
                result = new DynamicInstance(task.Result);
                return true;
            }

            return base.TryInvokeMember(binder, args, out result);
        }
        #endregion

        #region IDisposable interface

        public void Dispose()
        {
            // Blocks the caller until the driver's asynchronous disposal completes.
            _driver.DisposeAsync().Wait();
        }
        #endregion
    }
}
