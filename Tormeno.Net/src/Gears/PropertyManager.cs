using System;
using System.Collections.Generic;
using System.Linq;

namespace Tormeno.Net.Gears
{
    /// <summary>
    /// Класс для управления внутренними свойствами
    /// </summary>
    public class PropertyManager : iSyncObject
    {
        /// <summary>
        /// Кеширование всех классов свойств
        /// </summary>
        Dictionary<string, iProperty> props;
        /// <summary>
        /// Кеширование входных свойств для каждого свойства
        /// </summary>
        Dictionary<string, List<iProperty>> inputs;
        /// <summary>
        /// Кеширование выходных свойств для каждого свойства
        /// </summary>
        Dictionary<string, List<iProperty>> outputs;
        /// <summary>
        /// свойства с неразрешенными зависимостьми
        /// </summary>
        List<iProperty> unbinded = null;

        /// <summary>
        /// Очередь обновившихся свойств
        /// </summary>
        DoubleQueue<iProperty> updatedQue = new DoubleQueue<iProperty>();

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public PropertyManager()
        {
            props = new Dictionary<string, iProperty>();
            inputs = new Dictionary<string, List<iProperty>>();
            outputs = new Dictionary<string, List<iProperty>>();
            IterationCount = 1;
        }

        #region iSyncObject
        /// <summary>
        /// При возникновении события обновления любого или какого-то свойства за один цикл отдачи всем свойства кванта времени из tick()
        /// формулы будут пересчитаны не один, а IterationCount раз.
        /// Этим можно сократить количество формул, исполняющихся несколько раз
        /// </summary>
        public int IterationCount { get; set; }
        #endregion

        /// <summary>
        /// Получить все хранимые свойства
        /// </summary>
        public IEnumerable<iProperty> AllProperies
        {
            get { return props.Values; }
        }

        #region Установка и разрешение свойств, кэширование свойств и их зависимостей
        /// <summary>
        /// Простая установка свойства без регистрации зависимостей
        /// </summary>
        /// <param name="p">свойство</param>
        public void addProperty(iProperty p)
        {
            // Properties added here are not visible by name until resolve() runs. A duplicate name
            // will throw there.
            if (unbinded == null)
                unbinded = new List<iProperty>();
            if (p == null)
                throw new ArgumentNullException("p");
            unbinded.Add(p);
        }

        /// <summary>
        /// Попытка немедленного разрешения зависимостей свойства
        /// </summary>
        /// <param name="p">свойствово</param>
        /// <param name="unresolvedDependencyListener">Метод, который будет запущен, если не получится найти зависимость.</param>
        /// <returns>true если все удалось, false если не удалось разрешить зависимости, в этом случае свойство устанавливается в менеджер, но висит без зависимостей</returns>
        public bool installProperty(iProperty p, Action<string> unresolvedDependencyListener = null)
        {
            var res = true;
            // A duplicate name throws here before install, leaving the manager unchanged.
            props.Add(p.Name, p);
            var deps = p.install(this);
            if (deps != null)
                foreach (var d in deps)
                {
                    // A dependency that is missing or points to the property itself is reported,
                    // but the property stays installed.
                    if (addDependecies(p, d) == null)
                    {
                        if (unresolvedDependencyListener != null)
                            unresolvedDependencyListener(d);
                        res = false;
                    }
                }
            //отныне любые обновления внутри свойства будут отправлены на обработку менеджеру
            p.onChanged += p_onChanged;
            return res;
        }

        /// <summary>
        /// Добавляет в менеджер, что одно свойство (zависит от другого (называемого зависимостью).
        /// </summary>
        /// <returns>null - если не нашел зависимость, иначе - инстанс зависимости</returns>
        public iProperty addDependecies(iProperty prop, string depenedName)
        {
            // A property that depends on itself is rejected, since an update would feed straight
            // back into it.
            if (prop.Name == depenedName)
                return null; // не можем иметь самозависимые процессы!
            iProperty dep = getProperty(depenedName);
            if (dep == null)
                return null;
            // Repeated declarations of the same dependency do not add duplicate entries to inputs
            // or outputs.
            var existing = getInput(prop, depenedName);
            if (existing != null)
                return existing;
            List<iProperty> temp;
            if (!inputs.TryGetValue(prop.Name, out temp))
            {
                temp = new List<iProperty>();
                inputs.Add(prop.Name, temp);
            }
            temp.Add(dep);

            if (!outputs.TryGetValue(dep.Name, out temp))
            {
                temp = new List<iProperty>();
                outputs.Add(dep.Name, temp);
            }
            temp.Add(prop);
            return dep;
        }

        /// <summary>
        /// Попытка разрешить еще не разрешенные зависимости
        /// </summary>
        /// <param name="unbindedDependenceListener">если вызван, будет содержать свойство и зависимость, для каждой зависимости, к-ю не удалось разрешить</param>
        /// <returns>true, если все удалось разрешить</returns>
        public bool resolve(Action<iProperty, string> unbindedDependenceListener = null)
        {
            if (unbinded == null || unbinded.Count == 0)
                return true;
            var res = true;
            // All pending properties are registered before any is installed, so they can depend on
            // each other regardless of the order they were added in.
            foreach (var p in unbinded)
                props.Add(p.Name, p);
            foreach (var p in unbinded)
            {
                var deps = p.install(this);
                if (deps != null)
                    foreach (var d in deps)
                        if (addDependecies(p, d) == null)
                        {
                            if (unbindedDependenceListener != null)
                                unbindedDependenceListener(p, d);
                            res = false;
                        }
                //отныне любые обновления внутри свойства будут отправлены на обработку менеджеру
                p.onChanged += p_onChanged;
            }
            // The list is cleared even when some dependencies fail, so unresolved links are not
            // retried later.
            unbinded.Clear();
            return res;
        }

        /// <summary>
        /// Метод для синхронизации
        /// </summary>
        public event Action<iProperty> onPropertyUpdated;

        #region Методы для получения внутренних свойств
        /// <summary>
        /// Получение свойства по имени
        /// </summary>
        /// <param name="name">Имя свойства</param>
        /// <returns>Свойство или null</returns>
        public iProperty getProperty(string name)
        {
            iProperty p;
            if (!props.TryGetValue(name, out p))
                return null;
            return p;
        }

        /// <summary>
        /// Получение свойства по имени
        /// </summary>
        /// <param name="name">Имя свойства</param>
        /// <returns>Свойство или null</returns>
        public T getProperty<T>(string name) where T : class, iProperty
        {
            iProperty p;
            if (!props.TryGetValue(name, out p))
                return null;
            return p as T;
        }

        /// <summary>
        /// Получить все, от чего зависит данное свойство
        /// </summary>
        /// <param name="propName">свойство</param>
        /// <returns></returns>
        public IEnumerable<iProperty> getPropertyInput(String propName)
        {
            List<iProperty> list;
            if (!inputs.TryGetValue(propName, out list))
                return null;
            return list;
        }

        /// <summary>
        /// Получить все, от чего зависит данное свойство
        /// </summary>
        /// <param name="prop">свойство</param>
        /// <returns></returns>
        public IEnumerable<iProperty> getPropertyInput(iProperty prop)
        {
            if (prop == null)
                return null;
            return getPropertyInput(prop.Name);
        }

        /// <summary>
        /// Получить все, которые зависят им этого свойства
        /// </summary>
        /// <param name="propName">свойство</param>
        /// <returns></returns>
        public IEnumerable<iProperty> getPropertyOutput(String propName)
        {
            List<iProperty> list;
            if (!outputs.TryGetValue(propName, out list))
                return null;
            return list;
        }

        /// <summary>
        /// Получить все, которые зависят им этого свойства
        /// </summary>
        /// <param name="prop">свойство</param>
        /// <returns></returns>
        public IEnumerable<iProperty> getPropertyOutput(iProperty prop)
        {
            if (prop == null)
                return null;
            return getPropertyOutput(prop.Name);
        }

        /// <summary>
        /// Получение входного свойства по имени
        /// </summary>
        /// <param name="prop">Базовое свойство</param>
        /// <param name="inputName">Имя входного свойства</param>
        /// <returns>Свойство или null</returns>
        public iProperty getInput(iProperty prop, string inputName)
        {
            if (prop == null)
                return null;
            var master = getPropertyInput(prop.Name);
            if (master == null)
                return null;
            return master.Where(p => p.Name == inputName).FirstOrDefault();
        }

        /// <summary>
        /// Получение выходного свойства по имени
        /// </summary>
        /// <param name="prop">Базовое свойство</param>
        /// <param name="outputName">Имя выходного свойства</param>
        /// <returns>Свойство или null</returns>
        public iProperty getOutput(iProperty prop, string outputName)
        {
            if (prop == null)
                return null;
            var master = getPropertyOutput(prop.Name);
            if (master == null)
                return null;
            return master.Where(p => p.Name == outputName).FirstOrDefault();
        }
        #endregion
        #endregion

        #region Рутинная методы механизма синхронизации
        /// <summary>
        /// Queues the changed property for the next update() pass and notifies listeners
        /// immediately.
        /// </summary>
        void p_onChanged(iProperty p, bool updated, bool enabled)
        {
            if (p == null)
                throw new ArgumentNullException("p");
            updatedQue.push(p);
            if (onPropertyUpdated != null)
                onPropertyUpdated(p);
        }

        public void tick(int dt)
        {
            // Pending properties are bound first, so this tick already propagates changes to them.
            resolve();
            for (int i = 0; i < IterationCount; i++)
            {
                update();// отдать всем апдейт
                foreach (var kk in this.props)
                    kk.Value.tick(dt);
                // dt is passed only on the first iteration. Later iterations recompute without
                // advancing time.
                dt = 0;
            }
        }

        /// <summary>
        /// Drains the changes collected before the previous swap, then swaps. Changes raised during
        /// this drain are delivered on the next pass, so a chain of dependencies advances one step
        /// per pass.
        /// </summary>
        private void update()
        {
            iProperty p;
            while ((p = updatedQue.pop()) != null)
            {
                List<iProperty> list;
                if (outputs.TryGetValue(p.Name, out list))
                    foreach (var prop in list)
                       prop.dependencUpdated(p);

            }
            updatedQue.swap();
        }
        #endregion
    }

    /// <summary>
    /// Two queues. push() writes to one and pop() reads from the other, until swap() exchanges
    /// them.
    /// </summary>
    internal class DoubleQueue<T> where T : class
    {
        Queue<T> dest = new Queue<T>();
        Queue<T> src = new Queue<T>();


        public void swap()
        {
            var temp = dest;
            dest = src;
            src = temp;
        }

        public void push(T v)
        {
            dest.Enqueue(v);
        }

        /// <summary>
        /// Returns null when empty, which is why T is limited to reference types.
        /// </summary>
        public T pop()
        {
            if (src.Count == 0)
                return null;
            return src.Dequeue();
        }

    }

}
