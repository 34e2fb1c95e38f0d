namespace Tormeno.Net.Desc
{
    public interface iObservable
    {
        /// <summary>
        /// Попросить наблюдимый объект (наблюдимый экземпляр типа или весь экземпляр в целом - комбинацию данных типов)
        /// обеспечить поочередную индикацию/обход своих наблюдимых значений. При этом полиморфные типы должны засечь тип данных в пакете.
        /// </summary>
        /// <returns>True - если обход был успешным </returns>
        bool observe(iInstanceObserver observator);
    }
}
