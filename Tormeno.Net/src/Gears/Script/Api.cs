using System;
using System.Collections.Generic;

namespace Tormeno.Net.Gears.Script {

    /// <summary>
    /// Стандартная реализация intface iApi<T> и iAggregate<T>.
    /// </summary>
    public class Api<T> : iApi<T>, iAggregate<T> {

        /// <summary>
        /// Словарь всей переменных этого интерфейса.
        /// </summary>
        private Dictionary<string, iVariable<T>> vars = new Dictionary<string, iVariable<T>>();

        /// <summary>
        /// Словарь всей констант этого интерфейса.
        /// </summary>
        private Dictionary<string, iVariable<T>> constants = new Dictionary<string, iVariable<T>>();

        /// <summary>
        /// Словарь всей бинарных операторов этого интерфейса.
        /// </summary>
        private Dictionary<string, iBinaryOperator<T>> ops = new Dictionary<string, iBinaryOperator<T>>();

        /// <summary>
        /// Словарь всей функций этого интерфейса.
        /// </summary>
        private Dictionary<string, iMethod<T>> funcs = new Dictionary<string, iMethod<T>>();

        /// <summary>
        /// Словарь вложенных интерфейсов.
        /// </summary>
        private Dictionary<string, iApi<T>> apis = new Dictionary<string, iApi<T>>();

        /// <summary>
        /// Регистрирует бинарный опреатов op в интерфейсе.
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="op">Опреатор</param>
        public void registerOperator(string name, iBinaryOperator<T> op) {
            // A name that is already registered in the same dictionary makes Add throw; the same
            // name may still appear once in each of the dictionaries.
            if (op == null) {
                throw new ArgumentNullException(nameof(op));
            }
            ops.Add(name, op);
        }

        /// <summary>
        /// Регистрирует функцию f в интерфейсе.
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="f">Функция</param>
        public void registerMethod(string name, iMethod<T> f) {
            if (f == null) {
                throw new ArgumentNullException(nameof(f));
            }
            funcs.Add(name, f);
        }

        /// <summary>
        /// Регистрирует константу cnst в интерфейсе.
        /// </summary>
        /// <param name="name">Имя</name>
        /// <param name="cnst">Константу</name>
        public void registerConstant(string name, iVariable<T> cnst) {
            if (cnst == null) {
                throw new ArgumentNullException(nameof(cnst));
            }
            constants.Add(name, cnst);
        }

        /// <summary>
        /// Регистрирует переменную var в интерфейсе.
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="var">Переменная</param>
        public void registerVar(string name, iVariable<T> var) {
            if (var == null) {
                throw new ArgumentNullException(nameof(var));
            }
            vars.Add(name, var);
        }

        /// <summary>
        /// Регистрирует вложенный интерфейс.
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="api">Интерфеейс</param>
        public void registerApi(string name, iApi<T> api) {
            if (api == null) {
                throw new ArgumentNullException(nameof(api));
            }
            apis.Add(name, api);
        }

        /// <summary>
        /// Возвращает переменную с именем name из 
        /// этого интерфейса.
        /// </summary>
        /// <param name="name">Имя</param>
        /// <returns>Переменная</returns>
        public iVariable<T> getVar(string name) {
            iVariable<T> a;
            if (vars.TryGetValue(name, out a)) {
                return a;
            }
            return null;
        }

        /// <summary>
        /// Возвращает константу с именем name из 
        /// этого интерфейса.
        /// </summary>
        /// <param name="name">Имя</param>
        /// <returns>Константа</returns>
        public iVariable<T> getConst(string name) {
            iVariable<T> a;
            if (constants.TryGetValue(name, out a)) {
                return a;
            }
            return null;
        }
        /// <summary>
        /// Возвращает метод с именем name из 
        /// этого интерфейса.
        /// </summary>
        /// <param name="name">Имя</param>
        /// <returns>Метод</returns>
        public iMethod<T> getFunc(string name) {
            iMethod<T> a;
            if (funcs.TryGetValue(name, out a)) {
                return a;
            }
            return null;
        }

        /// <summary>
        /// Возвращает бинарный оператор с 
        /// именем name из этого интерфейса.
        /// </summary>
        /// <param name="name">Имя</param>
        /// <returns>Бинарный оператор</returns>
        public iBinaryOperator<T> getOperator(string name) {
            iBinaryOperator<T> a;
            if (ops.TryGetValue(name, out a)) {
                return a;
            }
            return null;
        }

        /// <summary>
        /// Возвращает интерфейс с именем name из 
        /// данного интерфейса.
        /// </summary>
        /// <param name="name">Имя</param>
        /// <returns>Интерфейс</returns>
        public iApi<T> getApi(string name) {
            iApi<T> a;
            if (apis.TryGetValue(name, out a)) {
                return a;
            }
            return null;
        }

        /// <summary>
        /// Lookup order is variable, then method, then constant; operators and nested APIs are
        /// never returned here.
        /// </summary>
        public iNode<T> select(string name) {
            var v = getVar(name);
            if (v != null) {
                return new VariableNode<T>(name, v);
            }
            var m = getFunc(name);
            if (m != null) {
                return new MethodNode<T>(name, m);
            }
            var c = getConst(name);
            if (c != null) {
                return new ConstantNode<T>(name, c);
            }
            return null;
        }
    }
}
