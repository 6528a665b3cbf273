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
    /// <summary>Disposes the main window after the tests that use it, before the runner unloads.</summary>
    [Xunit.CollectionDefinition("App")]
    public class AppCollection : Xunit.ICollectionFixture<AppCollection>, IDisposable
    {
        public void Dispose()
        {
            App.Form.Dispose();
        }
    }

    internal static class App
    {
        private static FormMain form = null;

        public static FormMain Form
        {
            get
            {
                if (form == null)
                {
                    MeshView.LoadSpatialGraphs(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shapes"));
                    form = new FormMain();
                    typeof(Program).GetField("formMain", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, form);
                    form.CreateControl();
                }
                return form;
            }
        }

        public static object Call(object target, string method, params object[] args)
        {
            MethodInfo m = null;
            foreach (MethodInfo candidate in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                if (candidate.Name == method && candidate.GetParameters().Length == args.Length)
                    m = candidate;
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

        /// <summary>Closes every tab the way the close button does.</summary>
        public static void CloseAll()
        {
            System.Windows.Forms.TabControl tabs = Get<System.Windows.Forms.TabControl>(Form, "tabControlMain");
            while (tabs.TabPages.Count > 0)
            {
                tabs.SelectedIndex = 0;
                Call(Form, "buttonCloseModel_Click", null, null);
            }
        }

        public static string DataPath(string name)
        {
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }
    }
}
