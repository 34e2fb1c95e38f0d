namespace Tormeno.Net
{
    /// <summary>
    /// Factory of net stuff
    /// </summary>
    using Desc;
    using FrontEnd;
    public static class NetDeviceStuff
    {
        /// <summary>
        /// Создать расширение клиентского интерфейса для удаленного, виртуального устройства
        /// </summary>
        /// <param name="id">Идентификатор интерфейса на виртуальном устройстве</param>
        /// <param name="client">Локальное клиентское устройство</param>
        /// <param name="sender">Пользователь, осществляющий вызовы метод локального устройства</param>
        /// <returns>Удаленный интерфейс клиента для виртуального устройства</returns>
        public static iRemoteClientInterface RemoteClientInterfaceFactory(this iVirtualDevice self, int id, iLocalDevice client, iUser sender)
        {
            if (self.Net == null)
            {
                return null;
            }

            // The path runs from the client to this device; the proxy sends through the client's
            // point, not through this device's.
            NetPath path = self.Net.Map.findPath(client.VirtualPath, self.VirtualPath);
            if (path == null)
            {
                return null;
            }

            if (self.Description == null)
            {
                return null;
            }

            Desc.iInterface serverInterfaceDesc = self.Description.getInterface(id);
            if (serverInterfaceDesc == null)
            {
                return null;
            }

            ClientInterface iface = new ClientInterface(self.Description.Library, serverInterfaceDesc);
            iface.Point = client.Point;

            return new RemoteClientInterface(iface)
            {
                Sender = sender,
                VID = self.Description.VID,
                Address = AddressFactory.create(path)
            };
        }

        /// <summary>
        /// Создать расширение клиентского интерфейса для удаленного, виртуального устройства
        /// </summary>
        /// <param name="name">Имя интерфейса на виртуальном устройстве</param>
        /// <param name="client">Локальное клиентское устройство</param>
        /// <param name="sender">Пользователь, осществляющий вызовы метод локального устройства</param>
        /// <returns>Удаленный интерфейс клиента для виртуального устройства</returns>
        public static iRemoteClientInterface RemoteClientInterfaceFactory(this iVirtualDevice self, string name, iLocalDevice client, iUser sender)
        {
            if (self.Net == null)
            {
                return null;
            }

            NetPath path = self.Net.Map.findPath(client.VirtualPath, self.VirtualPath);
            if (path == null)
            {
                return null;
            }

            if (self.Description == null)
            {
                return null;
            }

            Desc.iInterface serverInterfaceDesc = self.Description.getInterface(name);
            if (serverInterfaceDesc == null)
            {
                return null;
            }

            ClientInterface iface = new ClientInterface(self.Description.Library, serverInterfaceDesc);
            iface.Point = client.Point;

            return new RemoteClientInterface(iface)
            {
                Sender = sender,
                VID = self.Description.VID,
                Address = AddressFactory.create(path)
            };
        }
    }
}
