using System;
using System.IO;

using Tormeno.UDDB.Libs;

namespace Tormeno.UDDB
{
    /// <summary>
    /// Общий родитель для всех типов, включая устройства, макросы, регистры и биты.
    /// </summary>
    public abstract class Object : iObject
    {
        private int id;
        private Object parent;
        private string name;
        protected string title;
        protected string desc;
        private AttributeList attr;

        public abstract MetaType MetaType { get; }
        //////////////////////////////
        public Object()
        {
            parent = null;
            attr = new AttributeList();
            // -1 means no ID has been given yet.
            id = -1;
        }
        //////////////////////////////
        public int ID
        {
            get { return id;   }
            set { id = value;  }
        }
        public string Name
        {
            get { return name;   }
            set { name = value;  }
        }
        public string Title
        {
            get { return title;   }
            set { title = value;  }
        }
        public string Desc
        {
            get { return desc;   }
            set { desc = value;  }
        }

        /// <summary>
        /// Освобождает внутренние ресурсы и ссылки, для быстрой очистки дерева.
        /// </summary>
        public virtual void die()
        {
            // The null check lets die run twice; after it, attribute methods throw
            // NullReferenceException.
            if(attr != null)
            {
                attr.clear();
                attr = null;
            }
            parent = null;
        }
        /// <summary>
        /// Валидация объекта, то есть проверка на наличие всех необходимых данных.
        /// </summary>
        /// <returns>Число ошибок валидации</returns>
        public virtual int validate()
        {
            // An empty title falls back to the name and is reported; an empty description is only
            // reported.
            if(string.IsNullOrEmpty(title))
            {
                Title = name;
                Analyzer.Collector.assignDefault(this, eAnalyzedParam.Title);
            }
            if(string.IsNullOrEmpty(desc))
            {
                Analyzer.Collector.assignDefault(this, eAnalyzedParam.Desc);
            }

            if(!string.IsNullOrEmpty(title) &&
                !string.IsNullOrEmpty(desc) &&
                title == desc)
            {
                Analyzer.Collector.titleAndDescEqual(this);
            }

            // These checks only report notes and never count as errors.
            return 0;
        }
        /// <summary>
        /// Валидация атрибутов объекта
        /// </summary>
        /// <returns>Число ошибок валидации</returns>
        public virtual int validateAttribute()
        {
            return attr.validate(this);
        }
        /// <summary>
        /// Глубокое сравнение объекта.
        /// </summary>
        /// <returns>Да - объекты равны</returns>
        public virtual bool Equals(Object obj)
        {
            if(obj == null)
                return false;
            else
            {
                // ID and parent are not compared.
                return name == obj.Name &&
                    title == obj.title &&
                    desc == obj.desc &&
                    attr.Equals(obj.attr);
            }
        }
        /// <summary>
        /// Глубокое копирование параметров объекта
        /// </summary>
        protected void copyFrom(Object src)
        {
            name = src.name;
            title = src.title;
            desc = src.desc;
            id = src.id;
            // Attributes are copied into this object's own list rather than shared.
            attr.copyFrom(src.attr);
        }
        ////////////////////////////////////////
        /// <summary>
        /// Загрузить параметр objecta из потока
        /// </summary>
        protected bool loadParam(XmlStream st, string _name)
        {
            switch(_name)
            {
                case "id":
                    ID = OuroborosHelper.load_id(st);
                    break;
                case "title":
                    OuroborosHelper.load_localizable_param(st, ref title, this, eAnalyzedParam.Title);
                    break;
                case "desc":
                    OuroborosHelper.load_localizable_param(st, ref desc, this, eAnalyzedParam.Desc);
                    break;
                case "attrs":
                    OuroborosHelper.load_attributes(st, Attr);
                    break;
                case "lua":
                    OuroborosHelper.convertData2Attr(st, Attr);
                    break;
                default:
                    return false;
            }
            return true;
        }

        public AttributeList Attr { get { return attr; } }
        public virtual void save(XWriteStream st)
        {
            Stream io = st.Node.Data;
            // Field order ID, name, title, description, then attributes; load reads them back in
            // the same order.
            StreamStuff.push(io, ID);
            StreamStuff.push(io, Name);
            StreamStuff.push(io, Title);
            StreamStuff.push(io, Desc);
            attr.save(st);
        }
        public virtual void load(XReadStream st)
        {
            Stream io = st.Node.Data;
            ID = StreamStuff.pop_int(io);
            Name = StreamStuff.pop_string(io);
            Title = StreamStuff.pop_string(io);
            Desc = StreamStuff.pop_string(io);
            attr.load(st);
        }
        /// <summary>
        /// Родительский объект.
        /// Самый большой объект type_manager.
        /// </summary>
        public Object Parent
        {
            get { return parent; }
            set { parent = value; }
        }
        /// <summary>
        /// Формирует унаследованное описание и заголовок для объекта
        /// </summary>
        protected void descAndTitleInheritance(string def_title, string def_desc)
        {
            // Only fills an empty title; an explicit title is kept.
            if(string.IsNullOrEmpty(title))
            {
                if(!string.IsNullOrEmpty(def_title))
                {
                    title = def_title;
                }
                else
                if(parent != null && !string.IsNullOrEmpty(parent.Title) &&
                    parent.MetaType == this.MetaType)
                {
                    title = parent.title;
                }
                else
                {
                    title = name;
                }
                Analyzer.Collector.assignDefault(this, eAnalyzedParam.Title);
            }
        }
        /// <summary>
        /// Единоразовое и моментальное получение ссылки на тип по имени из родительского интерфейса
        /// или, в случае неудачи, из всего каталога.
        /// Бросает исключение в случае неизвестного имени.
        /// </summary>
        /// <param name="type_name">Ссылка на тип</param>
        /// <returns></returns>
        protected Type quick_resolve(string type_name)
        {
            if(string.IsNullOrEmpty(type_name))
                throw new StoreException("Некорректное имя типа");
            // Parent must be an Interface; otherwise the call throws NullReferenceException.
            Type result = (Parent as Interface).getType(type_name);
            if(result == null)
            {
                // Falls back to a search of the whole catalogue when the parent interface lacks
                // the type.
                result = Ouroboros.Instance.getType(type_name);
                if(result == null)
                    throw new StoreException("Ссылка на неизвестный тип: " + type_name);
            }
            return result;
        }
        /// <summary>
        /// Защищенное/позднее получение ссылки на тип по имени из контекста родительского интефейса
        /// или, всего каталога. В случае неудачи кладем callback. Бросает исключение в случае анонимного имени.
        /// </summary>
        /// <param name="type_name">Ссылка на тип</param>
        /// <param name="assignator">Действие по успешному получению ссылки</param>
        protected void later_resolve(string type_name, Action<Type> assignator)
        {
            if(string.IsNullOrEmpty(type_name))
                throw new StoreException("Некорректное имя типа");
            Type result = (Parent as Interface).getType(type_name);
            if(result == null)
            {
                result = Ouroboros.Instance.getType(type_name);
                if(result == null)
                {
                    // The callback runs later, at late binding after loading, so the field stays
                    // unset until then.
                    Ouroboros.Instance.resolveMeLaterPlease(type_name, assignator);
                    return;
                }
            }
            assignator(result);
        }
    }
}
