/*
 * Builds recording test doubles for any interface on top of DispatchProxy. Of<T> creates the proxy
 * and seeds its answers, and Answer adds or replaces one later. Every interface call lands in
 * Invoke, which logs the method name and argument array in Calls before answering. A test reaches
 * the recorder behind a proxy with Of(object) and counts calls with CountOf.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace WindowsUI.Tests
{
    /// <summary>
    /// A fake of any host interface: every member returns its type's default value unless the
    /// test gives it an answer, and every call is recorded.
    /// </summary>
    public class Fake : DispatchProxy
    {
        /// <summary>
        /// Keyed by method name alone, so overloads share one answer, and a later answer for the
        /// same name replaces the earlier one.
        /// </summary>
        private readonly Dictionary<string, Func<object[], object>> answers = new Dictionary<string, Func<object[], object>>();

        public List<(string Name, object[] Args)> Calls { get; } = new List<(string, object[])>();

        public static T Of<T>(params (string Name, Func<object[], object> Answer)[] answers) where T : class
        {
            T proxy = Create<T, Fake>();
            Fake fake = (Fake)(object)proxy;
            foreach (var (name, answer) in answers)
            {
                fake.answers[name] = answer;
            }

            return proxy;
        }

        public static Fake Of(object proxy) => (Fake)proxy;

        public void Answer(string name, Func<object[], object> answer) => this.answers[name] = answer;

        public int CountOf(string name) => this.Calls.FindAll(c => c.Name == name).Count;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            this.Calls.Add((targetMethod.Name, args));
            if (this.answers.TryGetValue(targetMethod.Name, out var answer))
            {
                // Answers get the proxy's own argument array, and writing into it is how they fill
                // ref and out parameters.
                return answer(args);
            }

            Type ret = targetMethod.ReturnType;
            // Without an answer, value types get their zero value (false, 0) and void or reference
            // returns get null.
            return ret.IsValueType && ret != typeof(void) ? Activator.CreateInstance(ret) : null;
        }
    }
}
