namespace Tormeno.Net.Desc
{
    public interface iInstanceObserver
    {
        /// <summary>
        /// После нахождения instance на элемент полиморфного типа - устанавливается метод.
        /// Теперь в массиве идут наблюдаемые элементы
        /// </summary>
        bool _void();
        /// <summary>
        /// Each callback returns whether the walk should continue.
        /// </summary>
        bool integer(IntegerInstance inst);
        bool real(RealInstance inst);
        bool str(StringInstance inst);
        bool enumeration(EnumInstance inst);
        bool array(ArrayInstance inst);
        bool bitfield(BitfieldInstance inst);
        bool structure(StructInstance inst);
        bool tuple(Tuple inst);
        bool variant(VariantInstance inst);
        bool union(UnionInstance inst);

        /// <summary>
        /// реализовыватель iInstanceObserver говорит каждому составному типу, сколько итемов у него есть. 
        /// </summary>
        /// <param name="openedValue">Откуда начинается наблюдение. Это нужно для определения типа полиморфного экземпляра</param>
        /// <param name="itemsCount">Количество дочерних элементов</param>
        /// <param name="runtime">Указывает, что экземпляр для этого типа не задан (нет в пакете)</param>
        /// <returns>True - если надо обойти все дочерние элементы</returns>
        bool open(Instance openedValue, int itemsCount, bool runtime);

        /// <summary>
        /// Сообщает об окончании наблюдения
        /// </summary>
        void close();
    }
}
