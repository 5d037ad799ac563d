using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Framework.Base;

namespace PELDEBEX.Client.Framework.Attributes
{
    /// <summary>
    /// Registers a module class under its key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public ModuleAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }
}

namespace PELDEBEX.Client.Framework
{
    /// <summary>
    /// Handler of a module's action or event.
    /// </summary>
    public delegate EventArgs SupportedHandler(string key, object sender, EventArgs e);

    public enum CopyType { NONE, Copy, Cut, REFERENCE, COPY = Copy, CUT = Cut }

    public interface IModule
    {
        string InstanceId { get; set; }
        void ShowUI(bool ifActivate, Control container);
        EventArgs PerformAction(string key, object sender, EventArgs e);
        void AddSupportedEvent(string key, SupportedHandler handler);
        void RemoveSupportedEvent(string key, SupportedHandler handler);
        void RaiseSupportedEvent(string key, object sender, EventArgs e);
    }

    /// <summary>
    /// A registered module: creates its instances, keeps the live ones, and keeps the event handlers
    /// shared by all of them.
    /// </summary>
    public class ModuleInfo
    {
        private readonly Type m_type;
        private readonly Dictionary<string, List<SupportedHandler>> m_events = new Dictionary<string, List<SupportedHandler>>();
        internal readonly List<IModule> Instances = new List<IModule>();

        internal ModuleInfo(Type type)
        {
            m_type = type;
        }

        public IModule CreateModule(object owner)
        {
            return CreateModule(owner, false);
        }

        /// <summary>
        /// Makes a new instance; with ifDisposeWithOwner it is disposed when the owner control is.
        /// </summary>
        public IModule CreateModule(object owner, bool ifDisposeWithOwner)
        {
            IModule module = (IModule)Activator.CreateInstance(m_type);
            Instances.Add(module);
            if (ifDisposeWithOwner && owner is Control)
                ((Control)owner).Disposed += delegate { ((Control)module).Dispose(); };
            return module;
        }

        internal void AddEvent(string key, SupportedHandler handler)
        {
            List<SupportedHandler> handlers;
            if (!m_events.TryGetValue(key, out handlers))
                m_events[key] = handlers = new List<SupportedHandler>();
            handlers.Add(handler);
        }

        internal void RemoveEvent(string key, SupportedHandler handler)
        {
            List<SupportedHandler> handlers;
            if (m_events.TryGetValue(key, out handlers))
                handlers.Remove(handler);
        }

        /// <summary>
        /// Calls the handlers on the UI thread, whatever thread raises the event.
        /// </summary>
        internal void RaiseEvent(string key, object sender, EventArgs e)
        {
            Control hub = (Control)ModuleInfoCollection.DefaultModule;
            if (hub.InvokeRequired)
            {
                hub.Invoke(new MethodInvoker(() => RaiseEvent(key, sender, e)));
                return;
            }
            List<SupportedHandler> handlers;
            if (m_events.TryGetValue(key, out handlers))
                foreach (SupportedHandler handler in handlers.ToArray())
                    handler(key, sender, e);
        }
    }

    /// <summary>
    /// The modules of the loaded assemblies, found once by their [Module] attribute.
    /// </summary>
    public class ModuleInfoCollection
    {
        private static ModuleInfoCollection s_instance;
        private static IModule s_defaultModule;
        private readonly Dictionary<string, ModuleInfo> m_modules = new Dictionary<string, ModuleInfo>();

        private ModuleInfoCollection()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types;
                }
                foreach (Type type in types)
                    if (type != null)
                        foreach (ModuleAttribute attribute in type.GetCustomAttributes(typeof(ModuleAttribute), false))
                            m_modules[attribute.Key] = new ModuleInfo(type);
            }
        }

        public static ModuleInfoCollection InstanceOf()
        {
            if (s_instance == null) s_instance = new ModuleInfoCollection();
            return s_instance;
        }

        public ModuleInfo this[string key]
        {
            get { return m_modules[key]; }
        }

        /// <summary>
        /// The application-wide event hub, created with its handle on the first caller's (UI) thread.
        /// </summary>
        public static IModule DefaultModule
        {
            get
            {
                if (s_defaultModule == null)
                {
                    IModule module = InstanceOf()["Default.Modules.DefaultModule"].CreateModule(null);
                    ((Control)module).CreateControl();
                    s_defaultModule = module;
                }
                return s_defaultModule;
            }
        }

        internal static ModuleInfo Of(Type type)
        {
            return InstanceOf()[((ModuleAttribute)type.GetCustomAttributes(typeof(ModuleAttribute), false)[0]).Key];
        }
    }

    /// <summary>
    /// A module with no UI that carries the application-wide events.
    /// </summary>
    [Module("Default.Modules.DefaultModule")]
    public class DefaultModule : BaseUserControl
    {
    }

    public static class Actions
    {
        /// <summary>
        /// Acts on the module's live instance, creating one when none is alive.
        /// </summary>
        public static EventArgs PerformAction(string moduleKey, string actionKey, object sender, EventArgs e)
        {
            ModuleInfo info = ModuleInfoCollection.InstanceOf()[moduleKey];
            IModule module = info.Instances.Count > 0 ? info.Instances[0] : info.CreateModule(null);
            return module.PerformAction(actionKey, sender, e);
        }

        /// <summary>
        /// Acts on the live instance of that id only; does nothing when there is none.
        /// </summary>
        public static EventArgs PerformAction(string moduleKey, string instanceId, string actionKey, object sender, EventArgs e)
        {
            IModule module = ModuleInfoCollection.InstanceOf()[moduleKey].Instances.Find(m => m.InstanceId == instanceId);
            return module == null ? null : module.PerformAction(actionKey, sender, e);
        }
    }
}

namespace PELDEBEX.Client.Framework.Base
{
    /// <summary>
    /// A module with a UI: its actions, and its events kept with its module's registration.
    /// </summary>
    public class BaseUserControl : UserControl, IModule
    {
        private readonly Dictionary<string, SupportedHandler> m_actions = new Dictionary<string, SupportedHandler>();

        public string InstanceId { get; set; }

        public virtual void RegisterHandlers()
        {
        }

        protected virtual void DisposeModule()
        {
        }

        protected void AddSupportedAction(string key, SupportedHandler handler)
        {
            m_actions[key] = handler;
        }

        /// <summary>
        /// Docks the module's UI into the container.
        /// </summary>
        public void ShowUI(bool ifActivate, Control container)
        {
            Dock = DockStyle.Fill;
            container.Controls.Add(this);
            if (ifActivate) Focus();
        }

        /// <summary>
        /// Calls the action's handler on the thread of the module's UI.
        /// </summary>
        public EventArgs PerformAction(string key, object sender, EventArgs e)
        {
            if (InvokeRequired)
                return (EventArgs)Invoke(new Func<EventArgs>(() => PerformAction(key, sender, e)));
            SupportedHandler handler;
            return m_actions.TryGetValue(key, out handler) ? handler(key, sender, e) : null;
        }

        public void AddSupportedEvent(string key, SupportedHandler handler)
        {
            ModuleInfoCollection.Of(GetType()).AddEvent(key, handler);
        }

        public void RemoveSupportedEvent(string key, SupportedHandler handler)
        {
            ModuleInfoCollection.Of(GetType()).RemoveEvent(key, handler);
        }

        public void RaiseSupportedEvent(string key, object sender, EventArgs e)
        {
            ModuleInfoCollection.Of(GetType()).RaiseEvent(key, sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeModule();
                ModuleInfoCollection.Of(GetType()).Instances.Remove(this);
            }
            base.Dispose(disposing);
        }
    }
}
