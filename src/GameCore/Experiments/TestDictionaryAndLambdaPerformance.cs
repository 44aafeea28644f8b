/*
 * Times 100,000 calls to an empty method three ways: through a delegate fetched from a nested
 * type-and-name dictionary, as a direct call, and through MethodInfo.Invoke. It logs the elapsed
 * real seconds for each loop, and Test fills the static map itself before timing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Debug = UnityEngine.Debug;

namespace GameCore.Experiments
{
    public class TestDictionaryAndLambdaPerformance
    {
        public class TestObj{
            public void Test(string text){}
        }

        private static Dictionary<Type, Dictionary<string, Func<object, object, object>>> typeMethods
            = new Dictionary<Type, Dictionary<string, Func<object, object, object>>>();

        public static void SetMethod<T0>(Type type, string methodName, Action<T0> method)
        {
            // The type must already have an inner dictionary, because the indexer throws
            // KeyNotFoundException otherwise.
            var methods = typeMethods[type];
            methods[methodName] = (obj, text) => { ((TestObj)obj).Test((string)text); return null; };
        }

        public static void Test()
        {
            var methods = new Dictionary<string, Func<object, object, object>>();
            methods["Test"]=(obj, text) => {((TestObj)obj).Test((string)text); return null;};
            // Add rejects a key that is already present, so Test can run only once per load of the
            // static map.
            typeMethods.Add(typeof(Character),methods);

            var obj = new TestObj();

            var t = Time.realtimeSinceStartup;
            for (int i = 0; i < 100000; i++)
            {
                typeMethods[typeof(Character)]["Test"](obj, "test");
            }

            Util.Log(Time.realtimeSinceStartup - t);

            t = Time.realtimeSinceStartup;
            for (int i = 0; i < 100000; i++)
            {
                obj.Test("test");
            }
            Util.Log(Time.realtimeSinceStartup - t);
            var method = obj.GetType().GetMethod("Test");
            t = Time.realtimeSinceStartup;
            for (int i = 0; i < 100000; i++)
            {
                // Each call allocates a new argument array, so that cost falls inside this timing.
                method.Invoke(obj, new object[]{"test"});
            }
            Util.Log(Time.realtimeSinceStartup - t);


        }
    }
}
