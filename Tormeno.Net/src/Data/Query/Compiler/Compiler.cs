/*
 * Holds the scheme compiler's per-compile state and its Test objects. Each Test is a named node
 * that keeps an ordered list of the other tests it depends on.
 */
using Tormeno.Net.Libs;
using Tormeno.Net.Libs.Feature;
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Data.Query.Compiler
{
    class SchemeRef
    {
    }

    public class SchemeCompiler
    {
        public SchemeCompiler() { }


        /// <summary>
        /// compile calls this first, so each compilation starts with no scheme tests left over from
        /// an earlier one.
        /// </summary>
        public void reset()
        {
            scheme_tests.Clear();
        }

        /// <summary>
        /// Компилирует для заданной схемы выражение
        /// </summary>
        /// <param name="sch"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public byte[] compile(Desc.DSL.Scheme.Scheme sch, QueryExpression query)
        {
            reset();

            var flatten_items = sch.flatten();

            foreach (var i in flatten_items)
                continue;


            return null;
        }


        private void extractSchemeRef(QueryExpression q)
        {
            var obs = new Observer();


        }

        Dictionary<string, SchemeTest> scheme_tests = new Dictionary<string, SchemeTest>();
    }

    public class Test : iNamed
    {
        /// <summary>
        /// Dependencies are kept in the order added; duplicates are allowed and null is rejected.
        /// </summary>
        List<Test> deps = new List<Test>();

        public Test(String name) => this.Name = name;
        public String Name { get; }
        public IReadOnlyList<Test> Dependencies { get => deps; }

        public void addDependencies(Test t)
        {
            if (t == null)
                throw new ArgumentNullException("t");

            deps.Add(t);
        }
    }

    public class SchemeTest : Test
    {
        /// <summary>
        /// The test is named after the item's FullName.
        /// </summary>
        public SchemeTest(Desc.DSL.Scheme.Scheme s, Desc.DSL.Scheme.SchemeItem item) : base(item.FullName)
        {
        }
    }

    public class QueryTest : Test
    {
        /// <summary>
        /// The name is "query." plus the operator name, so an OR node gives "query.OR".
        /// </summary>
        public QueryTest(QueryExpressionNode n) : base(string.Format("query.{0}", n.Op.ToString()))
        {

        }
    }
}
