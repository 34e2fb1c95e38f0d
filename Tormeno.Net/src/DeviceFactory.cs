namespace Tormeno.Net
{
    using Desc;
    using Driver;
    using Driver.Infra;
    using Driver.CPX;

    /// <summary>
    /// Фабрика готовых устройств
    /// </summary>
    public static class DeviceFactory
    {
        /// <summary>
        /// Получить хаб устройства, виртуального устройства
        /// </summary>
        /// <param name="context">Сетевой контекст</param>
        /// <param name="name">Имя узла</param>
        /// <returns></returns>
        public static VirtualDevice createHub(NetManager context, string name = null)
        {
            // The card always uses the well-known hub VID, even when a synthesized descriptor is
            // built.
            var card = new DeviceCard((int)WellKnownDevice.Hub);

            iDevice devDesc = context.DeviceLibrary.getDevice((int)WellKnownDevice.Hub);
            if (devDesc == null)
            {
                iInterface nodeDesc = null;
                iInterface urbDesc = null;
                // Takes Urb and Node from the first device that has Node; urbDesc comes from that
                // same device and may still be null.
                foreach (var I in context.DeviceLibrary.Devices)
                {
                    urbDesc = I.getInterface((int)WellKnownInterface.Urb);
                    nodeDesc = I.getInterface((int)WellKnownInterface.Node);
                    if (nodeDesc != null)
                    {
                        break;
                    }
                }

                if (urbDesc == null || nodeDesc == null)
                {
                    return null;
                }

                Device newDesc = new Device(context.DeviceLibrary);
                newDesc.Name = "__MasterHub";
                newDesc.VID = card.VID;

                newDesc.addInterface(urbDesc);
                newDesc.addInterface(nodeDesc);
                Interface svcif = new Interface();
                // The extra service interface at ID 255 carries the hub's name as its interface
                // name.
                svcif.ID = 255;
                svcif.Name = newDesc.Name;
                newDesc.addInterface(svcif);

                // The synthesized descriptor is added to the library, so later calls find it and
                // skip this branch.
                context.DeviceLibrary.add(newDesc);
                devDesc = newDesc;
            }

            return new VirtualDevice(card, devDesc);
        }

        /// <summary>
        /// Получить виртуальное устройство по Дескриптору и Идентификации устройства
        /// </summary>
        /// <param name="device_description">Дескриптор устройства</param>
        /// <param name="card">Идентификация устройства</param>
        /// <returns>Виртуальное устройство на основе дескриптора и идентификации</returns>
        public static VirtualDevice createVirtualDevice(iDevice device_description, DeviceCard card)
        {
            return new VirtualDevice(card, device_description);
        }

        /// <summary>
        /// Получить виртуальное устройство сфорированное по умолчанию по дескриптору устройства
        /// </summary>
        /// <param name="device_description">Дескриптор устройства</param>
        /// <returns>Виртуальное устройство на основе дескриптора</returns>
        public static VirtualDevice createVirtualDevice(iDevice device_description)
        {
            // The VID is cast to ushort, so values above 65535 wrap into the card.
            return new VirtualDevice(new DeviceCard((ushort)device_description.VID), device_description);
        }

        /// <summary>
        /// Получить виртуальное устройство по контексту и идентификации устройства
        /// </summary>
        /// <param name="context">Сетевой контекст</param>
        /// <param name="card">Идентификация устройства</param>
        /// <returns>Виртуальное устройство на основе идентификации и описания из контекста</returns>
        public static VirtualDevice createVirtualDevice(NetManager context, DeviceCard card)
        {
            iDevice description = context.DeviceLibrary.getDevice(card.VID);
            if (description == null)
            {
                return null;
            }
            return new VirtualDevice(card, description);
        }

        /// <summary>
        /// Получить виртуальное устройство по контексту и VID устройства
        /// </summary>
        /// <param name="context">Сетевой контекст</param>
        /// <param name="vid">Заданный VID устройства</param>
        /// <returns>Виртуальное устройство сформированное из контекста по заданному VID</returns>
        public static VirtualDevice createVirtualDevice(NetManager context, ushort vid)
        {
            iDevice description = context.DeviceLibrary.getDevice(vid);
            if (description == null)
            {
                return null;
            }
            return new VirtualDevice(new DeviceCard(vid), description);
        }

        /// <summary>
        /// Получить виртуальное устройство по контексту и имени устройства
        /// </summary>
        /// <param name="context">Сетевой контекст</param>
        /// <param name="device_name">Имя устройства</param>
        /// <returns>Виртуальное устройство на основе контекста и имени устройства</returns>
        public static VirtualDevice createVirtualDevice(NetManager context, string device_name)
        {
            iDevice description = context.DeviceLibrary.getDevice(device_name);
            if (description == null)
            {
                return null;
            }
            return new VirtualDevice(new DeviceCard((ushort)description.VID), description);
        }
    }
}
