/*
 * Resolves a TypeRef to a type through the device library, using a device vid, an interface id and
 * a type name. A static reference carries its vid, while a dynamic one gets its vid by evaluating
 * VidExpression through an iResolver. Both paths end in the same three-step lookup, which throws
 * at the first step that finds nothing.
 */
using System;

namespace Tormeno.Net.Desc.DSL.Scheme
{
    // DSL
    public static class TypeRefExt
    {
        /// <summary>
        /// Только статический резолвинг. Сработает только если TypeRef имеет все данные
        /// </summary>
        /// <param name="self"></param>
        /// <returns></returns>
        public static iType resolve(this TypeRef self, iDeviceLibrary lib)
        {
            // Without a stored vid the reference needs a resolver context, so this overload
            // throws.
            if (!self.Vid.HasValue)
                throw new Exception($"Попытка статического резолвинга динамического TypeRef:{self}");

            return resolve(self.TypeName, self.InterfaceID, self.Vid.Value, lib);
        }

        /// <summary>
        /// Полный процес резолвинга. Динамический резолвится по контексту.
        /// </summary>
        /// <param name="self"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static iType resolve(this TypeRef self, iDeviceLibrary lib, iResolver ctx)
        {
            if (self.IsStatic)
                return self.resolve(lib);

            // Dynamic path: the vid comes from evaluating VidExpression in the given resolver, and
            // the result must convert to long.
            var vid_instance = ctx.resolve(self.VidExpression);
            if (vid_instance == null)
                throw new Exception($"Не удалось найти vid для TypeRef:{self}");

            if (!InstanceStuff.tryCastToLong(vid_instance, out long vid))
                throw new Exception($"Ошибка при конвертации в long для динамического vid. TypeRef:{self}");

            // The cast keeps only the low 32 bits, so a vid outside the int range does not throw
            // here.
            return TypeRefExt.resolve(self.TypeName, self.InterfaceID, (int)vid, lib);
        }

        /// <summary>
        /// Полный статический резолвинг. 
        /// </summary>
        /// <param name="type_name"></param>
        /// <param name="interface_id"></param>
        /// <param name="vid"></param>
        /// <param name="lib"></param>
        /// <returns></returns>
        public static iType resolve(string type_name, int interface_id, int vid, iDeviceLibrary lib)
        {
            // Looks up the device, then the interface, then the type by name; each missing step
            // throws with the ids searched so far.
            var device = lib.getDevice(vid);
            if (device == null)
                throw new Exception($"Не найдено устройство с vid:{vid}");

            var ifc = device.getInterface(interface_id);
            if (ifc == null)
                throw new Exception($"Не найден интерфейс {interface_id} для устройства с vid:{vid}");

            var t = ifc.Types.getItem(type_name);
            if (t == null)
                throw new Exception($"Не найден тип {type_name} в интерфейсе {interface_id} устройство с vid:{vid}");

            return t;
        }
}
}
