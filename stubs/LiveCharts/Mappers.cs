// Stand-in for LiveCharts.Charting, LiveCharts.Mappers and LiveCharts.Configurations.CartesianMapper<T>:
// the X/Y mapping of a point type to chart coordinates, registered globally per type (a chart draws
// nothing, so nothing reads it back).
using System;
using System.Collections.Generic;
using LiveCharts.Configurations;

namespace LiveCharts.Configurations
{
    public class CartesianMapper<T>
    {
        private Func<T, double> _x;
        private Func<T, double> _y;

        public CartesianMapper<T> X(Func<T, double> predicate)
        {
            _x = predicate;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> predicate)
        {
            _y = predicate;
            return this;
        }
    }
}

namespace LiveCharts
{
    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }

    public static class Charting
    {
        private static readonly Dictionary<Type, object> Configurations = new Dictionary<Type, object>();

        public static void For<T>(object config)
        {
            lock (Configurations)
                Configurations[typeof(T)] = config;
        }
    }
}
