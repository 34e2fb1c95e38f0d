/*
 * Models a device description and the define and element building blocks it is made of, taking
 * them through several stages. A Device is parsed from XML by init and may be merged with other
 * parts of the same description by agglutination. resolve then links the parent device and the
 * private interface, instancing fills a 256-slot table keyed by the low byte of each interface ID
 * (through specialization when there is a base device), and validate checks the result and fills
 * defaults. Slot 255 is the private interface, which receives the device's own typedefs,
 * properties, methods, events and defines. Define keeps raw name/value initializers and turns them
 * into a typed Instance on resolve, and Element supplies access level, pending type names and a
 * cached Cortege for serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tormeno.UDDB.Libs;


namespace Tormeno.UDDB
{
    //************************************************************************************************************************
    // Device
    //************************************************************************************************************************
    public class Device : Tormeno.UDDB.Object
    {
        /// <summary>
        /// Vendor id. It is -1 until a vid node or agglutination sets it, and validate turns a
        /// remaining -1 into the device ID.
        /// </summary>
        private int vid;
        /// <summary>
        /// -1 means unset, and validate replaces it with 0. Both vid and cid are merged by
        /// agglutinate_id, where any negative value counts as unset.
        /// </summary>
        private int cid;
        /// <summary>
        /// Null until a version node is read or merged from another part; validate substitutes 0.1
        /// with a warning.
        /// </summary>
        private Version ver;

        // <! iterface resolving and instance
        List<string> unresolved_interface;
        // iterface resolving and instance !>

        // <! stage process device - specialization
        string unresolved_parent;
        /// <summary>
        /// Set by resolve from the parent name read in init. A non-null value makes instancing run
        /// specialization.
        /// </summary>
        Device base_device;
        // stage process device - specialization !>

        private Interface[] interface_lookup;
        /// <summary>
        /// Number of occupied slots, raised by addInterface. The private interface added by the
        /// constructor makes it 1 from the start.
        /// </summary>
        private int interface_count;

        public Device()
            : base()
        {
            // The table has 256 slots, one per low byte of an interface ID. ID 255 puts the fresh
            // private interface in the last slot, which PrivateInterface reads and which init
            // fills with typedefs, properties and the rest.
            interface_lookup = new Interface[256];
            Interface ifc = new Interface();
            ifc.ID = 255;
            addInterface(ifc);

            unresolved_parent = null;
            base_device = null;
            vid = -1;
            cid = -1;
        }

        #region Overrides



        /// <summary>
        /// Two devices are equal when these all match: version, base device name (or both have
        /// none), VID, CID, interface count, every occupied slot, and the inherited comparison. A
        /// slot filled on one side and empty on the other makes them unequal, so interfaces placed
        /// at different IDs differ even when the counts agree.
        /// </summary>
        public override bool Equals(Tormeno.UDDB.Object obj)
        {
            Device d = obj as Device;
            if (d == null) return false;
            if (!d.ver.Equals(ver)) return false;
            if (d.base_device != null && base_device != null)
            {
                if (d.base_device.Name != base_device.Name)
                    return false;
            }
            else if (d.base_device != null || base_device != null)
                return false;
            if (d.VID != VID) return false;
            if (d.CID != CID) return false;
            if (d.InterfaceCount != InterfaceCount) return false;

            for (int i = 0; i < 256; i++)
            {
                if (d.interface_lookup[i] != null || interface_lookup[i] != null)
                {
                    if (d.interface_lookup[i] == null || interface_lookup[i] == null)
                        return false;

                    if (!d.interface_lookup[i].Equals(interface_lookup[i])) return false;
                }
            }

            return base.Equals(obj);
        }


        public override MetaType MetaType
        {
            get { return MetaType.Device; }
        }

        /// <summary>
        /// Interfaces are told to die before the table is dropped. Once the table is released,
        /// AllInterfaces and PrivateInterface have nothing to read.
        /// </summary>
        public override void die()
        {
            foreach (Interface ifc in AllInterfaces)
                ifc.die();

            interface_lookup = null;
            interface_count = 0;
            base_device = null;

            base.die();
        }

        /// <summary>
        /// Reads one device element from XML, with openDevice and closeDevice on Analyzer.Collector
        /// around the parse. Failing children are counted and, for properties, methods, events and
        /// defines, disposed of, and reading goes on, so one bad entry does not stop the rest.
        /// Returns true only when nothing failed. Interface names are only recorded here;
        /// instancing looks them up later.
        /// </summary>
        public bool init(XmlStream st)
        {
            int err_count = 0;

            string name = null;
            st.read_attr("name", ref name);
            Name = name;
            // The private interface takes the same name as the device.
            PrivateInterface.Name = name;

            // The local is reused for the parent attribute. The parent is held as a name only, and
            // resolve turns it into BaseDevice.
            if (st.read_attr("parent", ref name))
                unresolved_parent = name;

            Analyzer.Collector.openDevice(this);

            string sym = st.read_open_node();
            // A device element without children returns success here.
            if (sym == null) return err_count == 0;



            while (sym != null)
            {
                switch (sym)
                {
                    case "interface":
                        string iname = string.Empty;
                        st.read_attr("name", ref iname);
                        // add_unresolved drops duplicates, so an interface listed twice is queued
                        // once.
                        add_unresolved(iname);
                        break;
                    case "vid":
                        vid = OuroborosHelper.load_long_id(st);
                        break;
                    case "cid":
                        cid = OuroborosHelper.load_long_id(st);
                        break;
                    case "version":
                        ver = new Version(OuroborosHelper.load_fixedpoint(st));
                        break;
                    case "typedef":
                        // A plain typedef with its kind left Unknown. The array, enum, bitfield,
                        // struct and union cases below differ only in the MetaType they pass.
                        Typedef td = new Typedef(MetaType.Unknown);
                        if (td.load(st))
                        {
                            PrivateInterface.addTypedef(td);
                        }
                        else
                            err_count++;
                        break;
                    case "property":
                        Property prop = new Property();

                        // The element reaches the private interface only if its own init succeeds;
                        // if either init or the add fails, it is disposed of and counted.
                        if (prop.init(st) && PrivateInterface.addProperty(prop))
                        { }
                        else
                        {
                            err_count++;
                            prop.die();
                            prop = null;
                        }
                        break;
                    case "method":

                        Method method = new Method();

                        if (method.init(st) && PrivateInterface.addMethod(method))
                        { }
                        else
                        {
                            err_count++;
                            method.die();
                            method = null;
                        }
                        break;
                    case "event":
                        Event evnt = new Event();
                        if (evnt.init(st) && PrivateInterface.addEvent(evnt))
                        { }
                        else
                        {
                            err_count++;
                            evnt.die();
                            evnt = null;
                        }
                        break;
                    case "define":
                        Define define = new Define();

                        if (define.init(st) && PrivateInterface.addDefine(define))
                        { }
                        else
                        {
                            err_count++;
                            define.die();
                        }

                        break;
                    case "array":
                        Typedef tda = new Typedef(MetaType.Array);
                        if (tda.load(st))
                        {
                            PrivateInterface.addTypedef(tda);
                        }
                        else
                            err_count++;
                        break;
                    case "enum":
                        Typedef tde = new Typedef(MetaType.Enum);
                        if (tde.load(st))
                        {
                            PrivateInterface.addTypedef(tde);
                        }
                        else
                            err_count++;
                        break;
                    case "bitfield":
                        Typedef tdbf = new Typedef(MetaType.Bitfield);
                        if (tdbf.load(st))
                        {
                            PrivateInterface.addTypedef(tdbf);
                        }
                        else
                            err_count++;
                        break;
                    case "struct":
                        Typedef tds = new Typedef(MetaType.Struct);
                        if (tds.load(st))
                        {
                            PrivateInterface.addTypedef(tds);
                        }
                        else
                            err_count++;
                        break;
                    case "union":
                        Typedef tdu = new Typedef(MetaType.Union);
                        if (tdu.load(st))
                        {
                            PrivateInterface.addTypedef(tdu);
                        }
                        else
                            err_count++;
                        break;
                    case "id":
                        ID = OuroborosHelper.load_long_id(st);
                        // Puts the device ID in the high bits and 255 in the low byte, so
                        // addInterface and getInterface still map the private interface to slot
                        // 255. Example: ID 7 gives 7<<8 = 1792, OR 0xFF = 2047, and 2047 & 0xFF =
                        // 255.
                        PrivateInterface.ID = (ID << 8) | 0xFF;
                        break;
                    case "title":
                        // Title and description are loaded into the device, then copied onto the
                        // private interface so both report the same text.
                        OuroborosHelper.load_localizable_param(st, ref this.title, this, eAnalyzedParam.Title);
                        this.PrivateInterface.Title = this.Title;
                        break;
                    case "desc":
                        OuroborosHelper.load_localizable_param(st, ref this.desc, this, eAnalyzedParam.Desc);
                        this.PrivateInterface.Desc = this.Desc;
                        break;
                    case "attrs":
                        OuroborosHelper.load_attributes(st, this.Attr);
                        break;
                    case "lua":
                        // lua data goes to the private interface's attributes, while attrs nodes
                        // go to the device's own.
                        OuroborosHelper.convertData2Attr(st, this.PrivateInterface.Attr);
                        break;
                    default:
                        // Any other node name is kept as a device attribute instead of being
                        // rejected, so unknown tags never count as errors.
                        OuroborosHelper.converParam2Attr(sym, st, Attr);
                        break;
                }

                sym = st.read_next_node();
            }

            st.read_close_node();

            Analyzer.Collector.closeDevice();

            return err_count == 0;
        }

        /// <summary>
        /// Second stage, after init and any agglutination. Turns the parent name into a Device and
        /// resolves the private interface. The name is cleared even when the lookup fails, so a
        /// repeat call does not look again. A failing private interface returns false at once; a
        /// missing parent still lets the private interface resolve but makes the result false.
        /// </summary>
        public bool resolve()
        {
            bool res = true;
            Analyzer.Collector.openDevice(this);

            if (!string.IsNullOrEmpty(unresolved_parent))
            {
                base_device = Ouroboros.Instance.getDevice(unresolved_parent);
                if (base_device == null)
                {
                    Ouroboros.Instance.error("Ошибка специализации: Неизвестное базовое устройство " + unresolved_parent);
                    res = false;
                }
                unresolved_parent = null;
            }

            if (!PrivateInterface.resolve())
                return false;
            
            Analyzer.Collector.closeDevice();

            return res;
        }

        /// <summary>
        /// Third stage; it needs resolve to have set BaseDevice. Each queued name is looked up
        /// globally, cloned, parented to this device, given the private interface's overrides and
        /// placed in the slot of its ID. Every error is reported and the loop carries on, returning
        /// false if any step failed.
        /// </summary>
        public bool instancing()
        {
            // тут наваливаем всю работу по объединению частей одного устройства,
            // решение зависимостей между ними и наследования от базового устройства

            if (this.ID == 0) return true; // внешние устройства не инстванцируются, они отдельно хранятся.

            bool res = true;

            // обработка наследования
            if (this.BaseDevice != null)
            {
                // Specialization runs before the URB check. It queues the base device's interfaces
                // and replaces slot 255, so every clone below takes its overrides from the merged
                // private interface.
                if ( !specialization() )
                    res = false;
            }

            // ***************** добавляем логическому устройству интерфейс URB по умолчанию
            if (this.unresolved_interface == null)
            {
                add_unresolved("URB"); // логическое устройство без интерфейсов - экзотика
            }
            else
            {
                // EndsWith accepts any queued name ending in URB, so a prefixed name counts and no
                // plain URB is added.
                bool f = false;
                for (int i = 0; i < this.unresolved_interface.Count; i++)
                {
                    if (this.unresolved_interface[i].EndsWith("URB"))
                    {
                        f = true;
                        break;
                    }
                }

                if (!f) add_unresolved("URB");
            }

            foreach (string iname in unresolved_interface)
            {
                Interface ifc = Ouroboros.Instance.getInterface(iname);
                if (ifc != null)
                {
                    Interface iInclude = ifc.clone();
                    iInclude.Parent = this;              

                    // overriding receives the private interface. A false result means the clone
                    // could not take the device's overrides, and it is not added.
                    if (iInclude.overriding(PrivateInterface))
                    {
                        // Two included interfaces whose IDs share a low byte collide here; the
                        // second is reported and left out.
                        if (!addInterface(iInclude))
                        {
                            Ouroboros.Instance.error("Устройство '" + Name + "' включает несколько интерфейсов с ID = " + iInclude.ID);
                            res = false;
                        }
                    }
                    else
                    {
                        Ouroboros.Instance.error("Ошибка при инстанцированнии интерфейса " + ifc.Name);
                        res = false;
                    }
                }
                else
                {
                    Ouroboros.Instance.error("Устройство '" + Name + "' ссылается на неизвестный интерфейс '" + iname + "'");
                    res = false;
                }
            }

            // A null list tells validate that every name was consumed, including those that failed
            // and were reported above.
            unresolved_interface.Clear();
            unresolved_interface = null;

            return res;
        }

        /// <summary>
        /// Merges this device into a copy of its base device. The base private interface is cloned
        /// and given this device's overrides. This device's own defines and types are then added to
        /// the clone, which takes over slot 255 under this device's identity. Last, the base
        /// device's other interfaces are queued by name so that instancing includes them.
        /// Interfaces listed by the specialized device itself are reported and cleared.
        /// </summary>
        private bool specialization()
        {
            bool res = true;

            if (PrivateInterface == null)
                return false;

            if (unresolved_interface != null)
            {
                Ouroboros.Instance.error("Ошибка специализации. Устройство " + Name + " не может включать новых интерфейсов.");
                unresolved_interface.Clear();
            }

            Interface basePrivateInterface = BaseDevice.PrivateInterface.clone(); 
            if (!basePrivateInterface.overriding(PrivateInterface))
            {
                Ouroboros.Instance.error("Ошибка при инстанцированнии приватного интерфейса устройства " + Name);
                res = false;
            }
            else
            {
                // Registering the base's define IDs before assigning keeps this device's defines
                // off IDs the base already uses.
                ID_Assignator assignator = new ID_Assignator(256, null);

                // регистрируем все уже установленные ID в базовом устройстве
                foreach (Define def in basePrivateInterface.AllDefines)
                    assignator.register(def);

                // добавляем объявления из интерфейса унаследованного логического устройства, если их нет в переопределяющем интерфейсе
                foreach (Define def in PrivateInterface.AllDefines)
                {
                    def.ID = -1; // сбрасываем ID, пусть назначает заново
                    assignator.assign(def);

                    // A define whose name already exists in the base clone is reported; its ID has
                    // already been reassigned by this point.
                    if (!basePrivateInterface.addDefine(def))
                    {
                        Ouroboros.Instance.error("Ошибка при инстанцированнии приватного интерфейса устройства {0}, define c именем {1} уже объявлен в базовом устройстве", Name, def.Name);
                        res = false;
                    }
                }

                // добавляем объявления типов из интерфейса унаследованного логического устройства, если их нет в переопределяющем интерфейсе

                foreach (Type t in PrivateInterface.AllTypes)
                {
                    // Types are cloned against the base clone so the copies belong to the merged
                    // interface.
                    Type t2 = t.clone(basePrivateInterface);

                    if (!basePrivateInterface.addType(t2))
                    {
                        Ouroboros.Instance.error("Ошибка при инстанцированнии приватного интерфейса устройства {0} тип c именем {1} уже объявлен в базовом устройстве", Name, t.Name);
                        res = false;
                    }
                }

                // The merged interface takes this device's private ID, name, title, description,
                // attributes and parent, so it presents as this device's private interface rather
                // than the base's.
                basePrivateInterface.ID        = PrivateInterface.ID;
                basePrivateInterface.Name      = PrivateInterface.Name;
                basePrivateInterface.Title     = PrivateInterface.Title;
                basePrivateInterface.Desc      = PrivateInterface.Desc;
                basePrivateInterface.Attr.copyFrom(PrivateInterface.Attr);
                basePrivateInterface.Parent    = this;

                // The slot is written directly rather than through addInterface, so
                // interface_count does not change.
                interface_lookup[255] = basePrivateInterface;
            }

            // подготовка к инстанцированнию интерфейсов из базового устройства
            for (int i = 1; i < 255; i++)
            {
                // Slots 0 and 255 are skipped, and 255 was merged above. Names are queued instead
                // of interfaces, so instancing looks each one up globally and clones it afresh.
                Interface ifc = BaseDevice.getInterface(i);
                if (ifc != null)
                    add_unresolved(ifc.Name);
            }


            return res;
        }

        /// <summary>
        /// Returns the number of problems found, including the inherited count and each interface's
        /// count. It also fills defaults: vid falls back to the device ID, cid to 0, and a missing
        /// version to 0.1 with only a warning. Example: a device with ID 300 and no vid ends up
        /// with VID 300.
        /// </summary>
        public override int validate()
        {
            int res = 0;
            Analyzer.Collector.openDevice(this);
            res += base.validate();

            // A list that is still there means instancing did not consume the names.
            if (unresolved_interface != null) // интерфейсы не разрешились во что-нибудь
            {
                Ouroboros.Instance.error("Устройству '" + Name + "' не удалось найти некоторые из встроенных интерфейсов.");
                res++;
            }

            // The ID must fit in 16 bits, 0 to 65535.
            if (ID < 0 || ID > 65535)
            {
                Ouroboros.Instance.error("Устройство '" + Name + "' имеет некорректный ID - '" + ID + "'");
                res++;
            }

            if (vid == -1) vid = ID;
            if (cid == -1) cid = 0;

            if (ver == null)
            {
                ver = new Version(0, 1);
                Ouroboros.Instance.warning("Устройство '{0}' не имеет явного определения номера версии. Это очень, очень плохо. Вам должно быть стыдно. Немедленно укажите версию вашего устройства использую конструкцию version = nn.nn в области видимости устройства", Name);
            }
            else if (!ver.isOk())
            {
                Ouroboros.Instance.error("Устройство '" + Name + "' имеет некорректный номер версии '" + ver + "'");
                res++;
            }


            foreach (Interface ifc in AllInterfaces)
                res += ifc.validate();

            Analyzer.Collector.closeDevice();
            return res;
        }

        public override int validateAttribute()
        {
            int res = 0;

            foreach (Interface ifc in AllInterfaces)
                res += ifc.validateAttribute();

            return res + base.validateAttribute();
        }

        #endregion

        #region Public

        public int InterfaceCount
        { get { return interface_count; } }

        /// <summary>
        /// Only the low byte picks the slot, so 0x1203 and 3 return the same interface (0x1203
        /// &amp; 0xFF = 3). Any int is a valid argument; -1 maps to 255.
        /// </summary>
        public Interface getInterface(int id)
        {
            return interface_lookup[id & 0xFF];
        }

        /// <summary>
        /// Linear search by exact name over occupied slots. Returns the first match in slot order,
        /// or null.
        /// </summary>
        public Interface getInterface(string name)
        {
            foreach (Interface ifc in AllInterfaces)
            {
                if (ifc.Name == name)
                    return ifc;
            }

            return null;
        }

        /// <summary>
        /// Yields occupied slots in ascending order, so the private interface in slot 255 comes
        /// last. save writes interfaces in this order.
        /// </summary>
        public IEnumerable<Interface> AllInterfaces
        {
            get
            {
                for (int i = 0; i < 256; i++)
                {
                    if (interface_lookup[i] != null)
                        yield return interface_lookup[i];
                }
            }
        }

        public Interface PrivateInterface
        {
            get { return interface_lookup[255]; }
        }

        public Version Version
        {
            get { return ver; }
            set { ver = value; }
        }

        public Device BaseDevice
        {
            get { return base_device; }
        }


        /// <summary>
        /// Writes a node named after the device with tag 22. It holds the base fields, version
        /// value, VID, CID and ID, then an ifclist child whose tag is the interface count and which
        /// contains every interface in slot order. The two close calls end ifclist and then the
        /// device node.
        /// </summary>
        public override void save(XWriteStream st)
        {
            st.open(Name, 22);
            base.save(st);
            st.Node.Data.push(ver.Value);
            st.Node.Data.push(VID);
            st.Node.Data.push(CID);
            st.Node.Data.push(ID);
            st.open("ifclist", InterfaceCount);

            foreach (Interface ifc in AllInterfaces)
            {
                ifc.save(st);
            }

            st.close();
            st.close();
        }

        /// <summary>
        /// Reads the base fields, then version, vid and cid. With header_only it stops there and
        /// leaves interfaces, parent and pending names untouched. Otherwise the whole table, the
        /// private slot included, is emptied and refilled from ifclist.
        /// </summary>
        public void load(XReadStream st, bool header_only = false)
        {
            base.load(st);
            ver = new Version(st.Node.Data.pop_ushort());
            vid = st.Node.Data.pop_int();
            cid = st.Node.Data.pop_int();

            if (header_only) return;

            this.interface_count = 0;
            for (int i = 0; i < interface_lookup.Length; i++)
                interface_lookup[i] = null;
            this.unresolved_interface = null;
            this.base_device = null;

            IXNode node = st.open("ifclist");
            if (node == null) throw new StoreException("Отсутствует список интерфейсов");
            // The tag carries the count written by save. The chain of sibling nodes must hold
            // exactly that many; too few or too many throws a StoreException.
            int cnt = node.Tag;
            IXNode nodeIfc = node.Child;
            for (int i = 0; i < cnt; i++)
            {
                if (nodeIfc == null) throw new StoreException("Число интерфейсов меньше заявленного");
                Interface ifc = new Interface();
                ifc.Parent = this;
                // Points the stream at the interface node before ifc.load. After the loop st.Node
                // is set back to the device node.
                st.Node = nodeIfc;
                ifc.load(st);
                // Two stored interfaces sharing a low ID byte abort the load.
                if (!addInterface(ifc)) throw new StoreException("Дублирование имен интерфейсов");
                nodeIfc = nodeIfc.Next;
            }

            if (nodeIfc != null) throw new StoreException("Число интерфейсов больше заявленного");
            st.Node = node.Parent;
        }

        public override string ToString()
        { return "device " + Name + " ID:" + ID; }

        #endregion



        /// <summary>
        /// DID returns the same value as ID.
        /// </summary>
        public int DID
        {
            get { return this.ID; }
        }

        public int VID
        {
            get { return vid; }
        }

        public int CID
        {
            get { return cid; }
        }

        #region Implementation

        /// <summary>
        /// Places the interface in the slot given by the low byte of its ID and makes this device
        /// its parent. If the slot is occupied, the clash is reported, the slot and count stay as
        /// they are, and false is returned.
        /// </summary>
        public bool addInterface(Interface ifc)
        {
            if (interface_lookup[ifc.ID & 0xFF] != null)
            {
                Ouroboros.Instance.error("Попытка повторного добавления интерфейса с id:" + ifc.ID + " в устройство " + Name);
                return false;
            }

            interface_lookup[ifc.ID & 0xFF] = ifc;
            interface_count++;
            ifc.Parent = this;
            return true;
        }

        /// <summary>
        /// Merges another partial description of the same device into this one. Numbers and strings
        /// follow a fill-or-match rule: an unset value takes the other side's, and a set one must
        /// equal it or an exception is thrown. Interface names are joined without duplicates,
        /// attributes appended, versions compared by value, and the private interfaces merged.
        /// </summary>
        public void agglutination(Device src)
        {
            ID = agglutinate_id(ID, src.ID, "id");
            vid = agglutinate_id(vid, src.vid, "vid");
            cid = agglutinate_id(cid, src.cid, "cid");

            Title = agglutinate_string(Title, src.Title, "title");
            Desc = agglutinate_string(Desc, src.Desc, "desc");
            unresolved_parent = agglutinate_string(unresolved_parent, src.unresolved_parent, "parent");

            if (src.unresolved_interface != null)
            {
                foreach (string s in src.unresolved_interface)
                    add_unresolved(s);
            }

            Attr.append(src.Attr);

            if (ver == null)
                ver = src.ver;
            else if (src.ver != null && ver.Value != src.ver.Value)
            {
                throw new Exception(string.Format("Части описания устройства {0} имеют разные version, {1} и {2}", Name, ver, src.ver));
            }

            PrivateInterface.agglutination(src.PrivateInterface);
        }

        /// <summary>
        /// A negative value counts as unset. Example: my -1 and other 12 give 12; my 12 and other
        /// -1 keep 12; my 12 and other 13 throw.
        /// </summary>
        private int agglutinate_id(int my, int other, string name)
        {
            if (my < 0)
                my = other;
            else if (other >= 0 && other != my)
            {
                throw new Exception(string.Format("Части описания устройства {0} имеют разные {1}, {2} и {3}", Name, name, my, other));
            }

            return my;
        }

        /// <summary>
        /// The same rule with null as unset; an empty string counts as set.
        /// </summary>
        private string agglutinate_string(string my, string other, string name)
        {
            if (my == null)
                my = other;
            else if (other != null && other != my)
            {
                throw new Exception(string.Format("Части описания устройства {0} имеют разные {1}, {2} и {3}", Name, name, my, other));
            }

            return my;
        }

        /// <summary>
        /// Creates the list on first use and skips names already queued, unlike Element's
        /// add_unresolved, which keeps duplicates.
        /// </summary>
        private void add_unresolved(string name)
        {
            if (unresolved_interface == null)
                unresolved_interface = new List<string>();

            if (!unresolved_interface.Contains(name))
                unresolved_interface.Add(name);
        }

        #endregion
    }


    //************************************************************************************************************************
    // DeviceExtension
    //************************************************************************************************************************
    public static class DeviceExtension
    {
        /// <summary>
        /// Partial status is read from the device's attributes.
        /// </summary>
        public static bool isPartial(this Device dev)
        {
            return dev.Attr.isPartial();
        }
    }

    //************************************************************************************************************************
    // Define
    //************************************************************************************************************************
    public class Define : Element
    {
        /// <summary>
        /// Set from a const child node whose integer is non-zero; saved as a single byte.
        /// </summary>
        private bool const_mode;

        // define definition
        private Type type;

        // define instance
        private Instance inst;

        // parser state
        List<KeyValuePair<string, string>> items;

        public Define()
            : base()
        {
            // items keeps name/value pairs in file order until build applies them to an instance.
            items = new List<KeyValuePair<string, string>>();
        }

        public Define(string name, string type, int id)
            : this()
        {
            Name = name;
            // Only the type name is queued; resolve looks it up.
            add_unresolved(type);
            ID = id;
        }

        #region Overrides

        /// <summary>
        /// Equal only with the same const flag, the same Type object and the same initializers in
        /// the same order; a reordered list makes two defines unequal.
        /// </summary>
        public override bool Equals(Tormeno.UDDB.Object obj)
        {
            Define d = obj as Define;
            if (d == null) return false;
            if (d.const_mode != const_mode) return false;
            if (d.type != type) return false;
            if (d.items.Count != items.Count) return false;

            for (int i = 0; i < items.Count; i++)
            {
                if (d.items[i].Key != items[i].Key) return false;
                if (d.items[i].Value != items[i].Value) return false;
            }

            return base.Equals(obj);
        }

        public override void die()
        {
            type = null;
            inst = null;
            base.die();
        }

        #endregion

        #region Public Instancing

        // instancing
        public Define clone()
        {
            Define def = new Define();
            def.copyFrom(this);
            return def;
        }

        // instancing
        public void copyFrom(Define o)
        {
            base.copyFrom(o);
            const_mode = o.const_mode;
            type = o.type;
            // The initializers go with the copy, so a saved copy keeps its values.
            items.Clear();
            items.AddRange(o.items);
            // A new instance is built from the shared type, then filled from the source instance
            // through copyFrom.
            if (type != null)
                inst = type.instantiate();
            if (o.inst != null)
                inst.copyFrom(o.inst);
        }

        #endregion

        #region Public
        public Interface Parent
        {
            // Narrows the inherited Parent to Interface; a parent of any other kind reads as null.
            get { return base.Parent as Interface; }
            set { base.Parent = value; }
        }

        public override MetaType MetaType
        {
            get { return MetaType.Define; }
        }

        /// <summary>
        /// Reads the name, type and access attributes, logging and counting each one that is
        /// missing, then walks the child nodes. A const node sets the flag. A node that the
        /// inherited loadParam does not take must carry a value attribute, and becomes an
        /// initializer keyed by the node name. Returns true only if nothing failed.
        /// </summary>
        public override bool init(XmlStream st)
        {
            int err_count = 0;

            string txt = null;
            if (!st.read_attr("name", ref txt))
            {
                Ouroboros.Instance.error(st, "Не могу прочитать define::name");
                err_count++;
            }
            this.Name = txt;

            if (!st.read_attr("type", ref txt))
            {
                Ouroboros.Instance.error(st, "Не могу прочитать define::type");
                err_count++;
            }
            add_unresolved(txt);

            if (!st.read_attr("access", ref txt))
            {
                Ouroboros.Instance.error(st, "Не могу прочитать define::access");
                err_count++;
            }
            Level = AccessLevel.create(txt, AccessLevel.eLevel.User);

            string sym = st.read_open_node();
            if (sym == null) return err_count == 0;

            while (sym != null)
            {
                if (sym == "const")
                    this.const_mode = OuroborosHelper.load_integer(st) != 0;
                else
                {
                    if (!loadParam(st, sym))
                    {
                        string value = string.Empty;
                        if (st.read_attr("value", ref value))
                        {
                            items.Add(new KeyValuePair<string, string>(sym, value));
                        }
                        else
                        {
                            Ouroboros.Instance.error(st, "Не могу прочитать define::value::" + sym);
                            err_count++;
                        }
                    }
                }
                sym = st.read_next_node();
            }

            st.read_close_node();

            return err_count == 0;
        }

        /// <summary>
        /// Looks up the first queued type name through the parent interface's TypeManager, then
        /// builds the instance. The list is cleared once the type is found, so later calls go
        /// straight to build, which makes a fresh instance each time. A missing type logs both the
        /// error and the lookup's extra message.
        /// </summary>
        public override bool resolve(TypeManager tm)
        {

            if (unresolved != null && unresolved.Count > 0)
            {
                string lostedit;
                type = Parent.TypeManager.import(unresolved[0], out lostedit);
                if (type == null)
                {
                    say_error("не найден тип " + unresolved[0]);
                    say_error(lostedit);
                    return false;
                }

                unresolved.Clear();
                unresolved = null;
            }

            return build(tm);
        }

        /// <summary>
        /// Creates a new instance of the type and applies each initializer in order. A value is a
        /// macro to expand, a $name reference to another define of the same parent interface, or a
        /// literal. Failures are logged and make the result false, but the remaining initializers
        /// are still applied.
        /// </summary>
        public bool build(TypeManager tm)
        {
            bool res = true;
            inst = type.instantiate();
            string val = string.Empty;

            foreach (KeyValuePair<string, string> pair in items)
            {
                // expressions resolving and insertion
                if (MacroProcessor.isMacro(pair.Value))
                {
                    if (!MacroProcessor.expand(pair.Value, out val))
                    {
                        Ouroboros.Instance.error(string.Concat("Ошибка в макросе ", pair.Value, ": " + MacroProcessor.ErrorMessage));
                        res = false;
                    }
                }
                else if (pair.Value.Trim().StartsWith("$"))
                {
                    // The referenced define is resolved on demand so that its instance exists, and
                    // its string form becomes this value. Example: the item (size, $MAX) takes the
                    // text of define MAX's instance.
                    Define def = this.Parent.getDefine(pair.Value.Substring(1));
                    if (def == null)
                    {
                        Ouroboros.Instance.error("Не найден define " + pair.Value);
                        res = false;
                    }
                    else
                    {
                        def.getPreresolvedInstance(tm);
                        val = def.Instance.String;
                    }
                }
                else
                {
                    val = pair.Value;
                }

                if (!inst.set(pair.Key, val))
                {
                    Ouroboros.Instance.error("Ошибка при инициализации параметра " + Parent.Name + "." + Name + "." + pair.Key + " = " + pair.Value);
                    res = false;
                }
            }

            return res;
        }

        /// <summary>
        /// Resolves this define only if its type name is still pending, then returns its instance.
        /// build uses it for $ references.
        /// </summary>
        private Instance getPreresolvedInstance(TypeManager tm)
        {
            if (this.unresolved != null)
                resolve(tm);

            return this.Instance;
        }

        /// <summary>
        /// Adds one point each for a pending type name, a missing type and a missing instance to
        /// the inherited count.
        /// </summary>
        public override int validate()
        {
            int res = 0;

            if (unresolved != null) res++;
            if (type == null) res++;
            if (inst == null) res++;
            return base.validate() + res;
        }

        #endregion

        #region Instancing

        public override Cortege createInstance()
        {
            // The Cortege holds this define's instance as its single entry, or is empty when none
            // was built. The serialize and deserialize overrides below work on entry 0.
            Cortege c = new Cortege();
            if (inst != null) c.add(inst);
            return c;
        }

        public override bool deserialize(Cortege dest, BinaryStream st, bool param_ret)
        {
            return dest[0].deserialize(st);
        }

        public override bool deserialize(Cortege dest, StringStream st, bool param_ret)
        {
            return dest[0].deserialize(st);
        }


        public override bool serialize(BinaryStream st, Cortege src, bool param_ret)
        {
            return src[0].serialize(st);
        }

        public override bool serialize(StringStream st, Cortege src, bool param_ret)
        {
            return src[0].serialize(st);
        }

        #endregion
 
        #region Public

        public override string ToString()
        {
            return "define " + (Type == null ? "null" : Type.Name) + " " + Name;
        }

        public bool Const
        {
            get { return const_mode; }
            set { const_mode = value; }
        }

        public Type Type
        {
            get { return type; }
        }

        public Instance Instance
        {
            get { return inst; }
        }

        #endregion

        #region Load/Save

        /// <summary>
        /// Writes tag 20, the base fields, a const byte, the type's full name and an items node.
        /// Values are written after macro expansion and $ replacement, falling back to the raw text
        /// when either fails, so the stored text needs no further expansion.
        /// </summary>
        public override void save(XWriteStream st)
        {
            st.open(Name, 20);
            base.save(st);
            st.Node.Data.push((byte)(const_mode ? 1 : 0));
            st.Node.Data.push(type.FullName);
            st.open("items", items.Count);
            foreach (KeyValuePair<string, string> pair in items)
            {
                st.open(pair.Key);
                string val = pair.Value;
                if (MacroProcessor.isMacro(pair.Value))
                {
                    if (!MacroProcessor.expand(pair.Value, out val))
                        val = pair.Value;
                }
                else if (pair.Value.Trim().StartsWith("$"))
                {
                    Define def = this.Parent.getDefine(pair.Value.Substring(1));
                    if (def != null && def.Instance != null)
                        val = def.Instance.String;
                }
                st.Node.Data.push(val);
                st.close();
            }
            st.close();
            st.close();
        }

        /// <summary>
        /// Reads what save wrote and rejects nodes whose tag is not 20. The type is requested by
        /// name through later_resolve, and instancing waits for it. If the type is already known,
        /// values are applied at once; otherwise the delegate is queued with resolveMeLaterPlease.
        /// Stored values go straight to set, and a value that fails throws.
        /// </summary>
        public override void load(XReadStream st)
        {
            inst = null;
            items.Clear();

            if (st.Node.Tag != 20)
                throw new StoreException("Ошибка типа ноды");

            base.load(st);
            const_mode = st.Node.Data.pop_byte() != 0;
            string typeName = st.Node.Data.pop_string();

            // The callback fills the type field once the type is known, which may already happen
            // before the check further down.
            later_resolve(typeName, delegate(Type t) { type = t; });

            IXNode node = st.open("items");
            if (node == null) throw new StoreException("Отсутствует список элементов");
            int cnt = node.Tag;
            IXNode itemNode = node.Child;
            for (int i = 0; i < cnt; i++)
            {
                if (itemNode == null) throw new StoreException("Oбнаружено меньше элементов чем было заявлено");
                string value;
                if (!itemNode.Data.try_pop_string(out value))
                    throw new StoreException("Ошибка в элементе " + itemNode.Name);
                items.Add(new KeyValuePair<string, string>(itemNode.Name, value));
                itemNode = itemNode.Next;
            }
            if (itemNode != null) throw new StoreException("Найдено больше элементов чем было заявлено");

            Action<Type> t1 = delegate(Type t)
            {
                inst = type.instantiate();
                foreach (KeyValuePair<string, string> pair in items)
                {
                    if (!inst.set(pair.Key, pair.Value))
                        throw new StoreException("Ошибка при инициализации параметра " + Parent.Name + "." + Name + "." + pair.Key + " = " + pair.Value);
                }
            };

            if (type != null)
                t1(type);
            else
                Ouroboros.Instance.resolveMeLaterPlease(typeName, t1);

            // Returns the stream to the define node after walking the items.
            st.Node = node.Parent;
        }
        #endregion
    }


    //************************************************************************************************************************
    // Element
    //************************************************************************************************************************
    public abstract class Element : Tormeno.UDDB.Object
    {
        /// <summary>
        /// Starts as a new AccessLevel and is replaced through the Level setter or by a clone in
        /// copyFrom.
        /// </summary>
        private AccessLevel level;
        /// <summary>
        /// Cached Cortege made on first use by createInstance and reused by the serialize,
        /// deserialize and convert helpers; die and copyFrom drop it.
        /// </summary>
        protected Cortege instance;
        /// <summary>
        /// Pending type names, null when there are none.
        /// </summary>
        protected List<string> unresolved;

        public Element()
            : base()
        {
            level = new AccessLevel();
            instance = null;
        }

        #region Overrides
        public override bool Equals(Tormeno.UDDB.Object obj)
        {
            Element el = obj as Element;
            if (el == null) return false;
            // Level is compared with != before the inherited comparison.
            if (el.Level != Level) return false;
            return base.Equals(obj);
        }

        public override void die()
        {
            if (unresolved != null)
            {
                unresolved.Clear();
                unresolved = null;
            }
            if (instance != null)
            {
                instance.clear();
                instance = null;
            }
            base.die();
        }

        #endregion

        #region Abstract

        public abstract bool init(XmlStream st);

        public abstract bool resolve(TypeManager tm);

        #endregion

        #region Instancing

        // тупо копируем содержимое объекта
        public void copyFrom(Element o)
        {
            ID = o.ID;
            // The level is cloned instead of assigned, and the pending names are copied into this
            // element's own list.
            level = o.level.clone();
            if (o.unresolved == null)
                unresolved = null;
            else
            {
                if (unresolved == null) unresolved = new List<string>();
                unresolved.Clear();
                unresolved.InsertRange(0, o.unresolved);
            }
            instance = null; // там больше никто не может использоваться
            base.copyFrom(o);
        }

        /// <summary>
        /// Appends without checking for duplicates.
        /// </summary>
        protected void add_unresolved(string u)
        {
            if (unresolved == null) unresolved = new List<string>();
            unresolved.Add(u);
        }

        /// <summary>
        /// Prefixes the message with a word chosen by MetaType plus the parent and element names,
        /// then reports it as an error.
        /// </summary>
        protected void say_error(string txt)
        {
            string res;

            switch (MetaType)
            {
                case MetaType.Property:
                    res = "свойство ";
                    break;
                case MetaType.Method:
                    res = "метод ";
                    break;
                case MetaType.Event:
                    res = "событие ";
                    break;
                case MetaType.Define:
                    res = "константа ";
                    break;
                default:
                    res = "элемент ";
                    break;
            }
            res = "Ошибка: " + res + Parent.Name + "." + Name + " - " + txt;

            Ouroboros.Instance.error(res);
        }
        #endregion

        #region Public

        public AccessLevel Level
        {
            get { return level; }
            set { level = value; }
        }

        #endregion

        #region Factory_Methods
        public abstract Cortege createInstance();

        /// <summary>
        /// The cache is filled on first use, so repeated calls reuse one Cortege.
        /// </summary>
        public bool deserialize(BinaryStream st, bool param_ret)
        {
            if (instance == null)
                instance = createInstance();

            return deserialize(instance, st, param_ret);
        }
        public bool deserialize(StringStream st, bool param_ret)
        {
            if (instance == null)
                instance = createInstance();

            return deserialize(instance, st, param_ret);
        }

        public abstract bool deserialize(Cortege dest, BinaryStream st, bool param_ret);
        public abstract bool deserialize(Cortege dest, StringStream st, bool param_ret);

        public bool serialize(BinaryStream st, bool param_ret)
        {
            if (instance == null)
                instance = createInstance();

            return serialize(st, instance, param_ret);
        }

        public bool serialize(StringStream st, bool param_ret)
        {
            if (instance == null)
                instance = createInstance();

            return serialize(st, instance, param_ret);
        }

        public abstract bool serialize(BinaryStream st, Cortege src, bool param_ret);
        public abstract bool serialize(StringStream st, Cortege src, bool param_ret);

        /// <summary>
        /// Parses the text form into the cached Cortege and writes it as binary. If parsing fails,
        /// nothing is written and false is returned.
        /// </summary>
        public bool convert(BinaryStream dest, StringStream src, bool param_ret)
        {
            if (instance == null)
                instance = createInstance();

            return this.deserialize(instance, src, param_ret) && this.serialize(dest, instance, param_ret);
        }

        /// <summary>
        /// The reverse of the overload above: binary in, text out, with the same short-circuit on a
        /// failed parse.
        /// </summary>
        public bool convert(StringStream dest, BinaryStream src, bool param_ret)
        {
            if (instance == null)
                instance = createInstance();

            return this.deserialize(instance, src, param_ret) && this.serialize(dest, instance, param_ret);
        }

        #endregion

        #region Load/Save

        /// <summary>
        /// The level is written as a byte after the inherited fields, and load reads it back from
        /// the same position.
        /// </summary>
        public override void save(XWriteStream st)
        {
            base.save(st);
            st.Node.Data.push((byte)Level.Level);
        }

        public override void load(XReadStream st)
        {
            // Pending names are cleared before the stored state is read.
            unresolved = null;
            base.load(st);
            level.Level = (AccessLevel.eLevel)st.Node.Data.pop_byte();
        }
        #endregion
    }
}
