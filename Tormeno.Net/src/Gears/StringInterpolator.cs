using Tormeno.Net.Desc;
using System;
using System.Linq;
using System.Text;

namespace Tormeno.Net.Gears
{
    public static class InterpolatorContextExtension
    {
        /// <summary>
        /// Looks up the name in ctx first and falls back to alter only when ctx has no match.
        /// </summary>
        public static bool tryResolve(this iInterpolatorContext ctx, string name, out string result, iInterpolatorContext alter)
        {
            if (ctx.tryResolve(name, out result))
                return true;
            else if (alter != null && alter.tryResolve(name, out result))
                return true;
            return false;
        }
    }

    /// <summary>
    /// Класс-обертка из экземпляра, реализующий интерфейс резолвинга контекста для построителя строки
    /// Экземпляр является древовидной структурой
    /// Обращение к резовлву работает на концепции путей по объекту. В пути можно указывать
    /// - название класса
    /// - имя объекта (экземпляра компонента)
    /// - псевдоним
    /// - порядковый номер (экземпляра/глобала/аргумента)
    /// - тип компонента
    /// - тип данных (базовый тип или название enum/flag/stact/class)
    /// Порядок разрешения выхода по типу:
    /// - если последний объект разрешен в класс, выдаются атрибуты класса (по правилам *)
    /// - если последний объект кортеж или массив, выдается список дочерних элементов (по правилам *)
    /// - если последний объект enum или flag, выдается текущее значение (всегда строка с заглавнойбуквы)
    /// - если последний объект класс или struct, выдается список типа "имя: значение" (через query/join с \n)
    /// - если последний объект string/число, возвращается его текущее значение
    /// </summary>
    public class InstanceResolver : iInterpolatorContext
    {
        public InstanceResolver(Instance v = null)
        {
            this.Value = v;
        }

        /// <summary>
        /// Низлежащий инстанс
        /// </summary>
        public Instance Value { get; set; }
        /// <summary>
        /// Вышележащий инстанс
        /// </summary>
        public iInterpolatorContext Parent { get; set; }

        /// <summary>
        /// Resolves a path on Value. Enums render as their item title, strings as their raw value,
        /// and anything else through render(). When Value is null or the path does not select
        /// anything, the lookup is passed to Parent.
        /// </summary>
        public bool tryResolve(string name, out string result)
        {
            result = null;
            if (Value == null)
                return tryResolveWithParent(name, out result);
            var inst = Value.select(name);
            if (inst == null)
                return tryResolveWithParent(name, out result);
            try
            {
                if (inst.Class.MetaType == eMetaType.Enum)
                {
                    var e = inst as EnumInstance;
                    result = e.EnumItem.Title;
                }
                else if (inst.Class.MetaType == eMetaType.String)
                {
                    var e = inst as StringInstance;
                    result = e.StringValue;
                }
                else
                    result = inst.render();
            }
            catch (Exception e)
            {
                // Wraps a render failure with the key so the interpolator's error log names which
                // placeholder broke.
                throw new Exception("Ошибка при рендеринге значения с ключом '" + name + "'", e);
            }
            return true;
        }

        private bool tryResolveWithParent(string name, out string result)
        {
            result = null;
            if (Parent == null)
                return false;
            return Parent.tryResolve(name, out result);
        }

        public override string ToString()
        {
            // Throws when Value is null.
            return Value.ToString();
        }
    }

    /// <summary>
    /// Построитель строк с внедрением кода
    /// </summary>
    public class StringInterpolator
    {

        /// <summary>
        /// Метод для интерполяции строки. В фигурных скобках методом {name} указываются имена контекстных переменных.
        /// Скорость работы имеет линейную зависимость от дилина строки, но нелинейную - от количества подстановок. Т.е. длииную строку можно интерполировать
        /// хоть миллион раз за секунду, а сотню интерполяций замучаешься выполнять.
        /// </summary>
        /// <param name="template">Строка для интерполяции</param>
        /// <param name="context">Контекст для интерполяции</param>
        /// <param name="exception_list">Список исключений. В случае ошибки разрезолвинга либо нарушения баланса скобок туда будет добавлен объект</param>
        /// <returns>Интерполированная строка; null, если входная строка пустая либо отсутствует</returns>
        public static string interpolate(string template, iInterpolatorContext context, iExceptionLog<Exception> exception_list = null)
        {
            // An empty template gives null rather than an empty string.
            if (string.IsNullOrEmpty(template))
                return null;

            var sb = new StringBuilder();
            var oper = new StringBuilder();
            bool enable_operator = false;

            for (int i = 0; i < template.Length; i++)
            {
                var ch = template[i];

                if (!enable_operator)
                {
                    // Braces do not nest. A '{' inside a placeholder becomes part of the name, and
                    // there is no escape for a literal brace.
                    if (ch == '{')
                    {
                        enable_operator = true;
                        // Clears the buffer so the text of the previous placeholder does not carry
                        // over.
                        oper.Length = 0;
                    }
                    else
                    {
                        sb.Append(ch);
                    }
                }
                else
                {
                    if (ch == '}')
                    {
                        enable_operator = false;
                        string op = oper.ToString();
                        // interpolate this part
                        try
                        {
                            string resolved;
                            if (context.tryResolve(op, out resolved))
                                sb.Append(resolved);
                            else
                                throw new Exception(string.Format("Не удалось разрезолвить ссылку '{0}' в текущем контексте - ", op) + context);
                        }
                        catch (Exception e)
                        {
                            if (exception_list != null)
                            {
                                exception_list.addException(e);
                            }
                            // On failure the bare name is written out without its braces. The
                            // error is still recorded when a log is given.
                            sb.Append(op);
                        }
                    }
                    else
                    {
                        oper.Append(ch);
                    }
                }
            }
            // An unclosed '{' drops everything after it from the output. It is reported only when
            // a log is supplied.
            if (enable_operator && exception_list != null)
                exception_list.addException(new Exception(string.Format("В выражении '{0}' нарушен баланс скобок ", template) + "'{' '}'"));
            return sb.ToString();
        }

        public static string interpolate(string template, Instance ctx, iExceptionLog<Exception> elst = null)
        {
            return interpolate(template, new InstanceResolver(ctx), elst);
        }
    }
}
