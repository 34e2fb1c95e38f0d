namespace TELSAVEL.DM.DMS // dm.model.navigation
{
    using Tormeno.Net.Desc;
    using Tormeno.Net.Libs;
    using Tormeno.Net.Service.DM;
    using Tormeno.Net.Service.Diag.Server;

    /// <summary>
    /// Класс настроек одного комплекта навигации по радиомаякам
    /// </summary>
    public class NavRdfIPConf
    {
        /// <summary>
        /// Создает объект из instance
        /// </summary>
        /// <param name="id"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static NavRdfIPConf make(int id, Instance obj)
        {
            NavRdfIPConf r = new NavRdfIPConf(id);
            r.load(obj);
            return r;
        }

        /// <summary>
        /// Конструирует новый объект конфигурации комплекта радионавигации
        /// </summary>
        /// <param name="id">Порядковый номер комплекта</param>
        public NavRdfIPConf(int id)
        {
            ID = id;
        }

        /// <summary>
        /// Порядковый номер комплекта
        /// </summary>
        public int ID { get; }

        /// <summary>
        /// Устройство-источник данных приемника ответчика
        /// </summary>
        public eNavSource Source { get; set; }

        /// <summary>
        /// Адрес tcp-порта устройства-источника данных
        /// </summary>
        public string TCPPort { get; set; }

        /// <summary>
        /// Загрузка данных из instance
        /// </summary>
        /// <param name="obj"></param>
        public void load(Instance obj)
        {
            Source = (eNavSource)(int)obj.getItem("source").Value;
            TCPPort = obj.getItem("end_point").Value;
        }
    }

    /// <summary>
    /// Класс настроек одного комплекта навигации по радиомаякам
    /// </summary>
    public class NavComplexConf
    {
        /// <summary>
        /// Создает объект из instance
        /// </summary>
        /// <param name="id"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static NavComplexConf make(int id, Instance obj)
        {
            NavComplexConf r = new NavComplexConf(id);
            r.load(obj);
            return r;
        }

        /// <summary>
        /// Конструирует новый объект классации комплекта радионавигации
        /// </summary>
        /// <param name="id">Порядковый номер комплекта</param>
        public NavComplexConf(int id)
        {
            ID = id;
            Name = "N" + ID;
        }

        /// <summary>
        /// Порядковый номер комплекта
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Строовое представление порядкового номера компалекта
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Признак включенного состояния комплкта
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Строковое представление имени комплекта
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Имя маяка-запросчика
        /// </summary>
        public string BaseRdf { get; set; }

        /// <summary>
        /// Имя резервного маяка-запросчика
        /// </summary>
        public string ReserveRdf { get; set; }

        /// <summary>
        /// Загрузка данных из instance
        /// </summary>
        /// <param name="o"></param>
        public void load(Instance o)
        {
            Enabled = (int)o.getItem("enabled").Value != 0;
            Title = o.getItem("title").Value;
            BaseRdf = o.getItem("rdf_base").Value;
            ReserveRdf = o.getItem("rdf_reserve").Value;
        }
    }
}
