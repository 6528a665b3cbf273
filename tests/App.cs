using System;
using System.Reflection;
using FunctionalSubstructure;
using IsolineSegmentation;

namespace Tests
{
    /// <summary>
    /// The program's main window for tests, made once as Program.Main makes it and registered
    /// where Program.GetFormMain finds it; private handlers are called by name.
    /// </summary>
    internal static class App
    {
        private static FormMain form = null;

        public static FormMain Form
        {
            get
            {
                if (form == null)
                {
                    form = new FormMain();
                    typeof(Program).GetField("formMain", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, form);
                    form.CreateControl();
                }
                return form;
            }
        }

        public static object Call(object target, string method, params object[] args)
        {
            MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static string DataPath(string name)
        {
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }
    }
}
