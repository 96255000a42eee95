/*
 * Keeps one process-wide list of session-context listener objects and passes session lifecycle
 * events on to each of them. The list is built once, when the singleton is created. The built-in
 * listener goes in first, then any types named in the userInitialListener configuration section.
 * Each type is created by reflection and kept only once per runtime type. The Process methods call
 * the matching listener method in registration order, and a listener that throws is logged and
 * skipped so the rest still run.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;

using VALRELIO.Runtime.Config;
using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Services.Identification.Context;

namespace VALRELIO.Services.Identification
{
    /// <summary>
    /// 用户会话上下文初始
    /// </summary>
    internal class SessionContextInitialListenerManager
    {

        /// <summary>
        /// Declared before _instance because static initializers run in textual order and the
        /// private constructor writes to this log; placed after it, log would still be null during
        /// construction.
        /// </summary>
        private static IGTPLog log = VALRELIOLogManager.GetLogger(typeof(SessionContextInitialListenerManager));

        /// <summary>
        /// Holds at most one instance per runtime type, as enforced by Exists; registration order
        /// is the order in which the Process methods call the listeners.
        /// </summary>
        private List<ISessionContextInitialListener> _listeners = new List<ISessionContextInitialListener>();

        /// <summary>
        /// Created by a static field initializer, so PrepareListeners runs before the static
        /// constructor body below installs the session adapter.
        /// </summary>
        private static readonly SessionContextInitialListenerManager _instance = new SessionContextInitialListenerManager();
        public static SessionContextInitialListenerManager Instance { get { return _instance; } }

        static SessionContextInitialListenerManager()
        {
            // Installs the runtime session adapter on DataContextManager once per AppDomain, the
            // first time this class is used.
            DataContextManager.SetSessionAdapter(new RuntimeSessionContextAdapter());
        }

        private SessionContextInitialListenerManager()
        {
            PrepareListeners();
        }

        /// <summary>
        /// 调用各侦听类初始化用户会话上下文，优先级较高的侦听类先执行
        /// </summary>
        public void ProcessContextInitial(SessionContext context)
        {
            // 优先级较高
            foreach (ISessionContextInitialListener listner in _listeners)
            {
                // Each listener call is wrapped on its own so that one failure does not stop the
                // others; the same handling repeats in every Process method.
                try
                {
                    // The first pass runs only Priority listeners and the second loop runs the
                    // rest. With A (normal), B (priority) and C (normal) registered, the calls run
                    // B, A, C.
                    if (listner.Priority)
                    {
                        listner.InitialContext(context);
                    }
                }
                catch (Exception ex)
                {
                    log.WriteExceptionLog(ex, delegate (FormatMessageHandler m){
                        m(
                            "用户会话上下文 ProcessContextInitial exception：listenerClass={0}, contextKey={1}"
                            , listner.GetType().AssemblyQualifiedName
                            , context.ContextKey);
                    });
                }
            }
            foreach (ISessionContextInitialListener listner in _listeners)
            {
                try
                {
                    if (!listner.Priority)
                    {
                        listner.InitialContext(context);
                    }
                }
                catch (Exception ex)
                {
                    log.WriteExceptionLog(ex, delegate(FormatMessageHandler m) {
                        m(
                            "用户会话上下文 ProcessContextInitial exception：listenerClass={0}, contextKey={1}"
                            , listner.GetType().AssemblyQualifiedName
                            , context.ContextKey);
                    });
                }
            }
        }
        /// <summary>
        /// Calls UninitialContext on every listener in registration order, without the priority
        /// split used for initialisation.
        /// </summary>
        public void ProcessContextUninitial(SessionContext context)
        {
            foreach (ISessionContextInitialListener listner in _listeners)
            {
                try
                {
                    listner.UninitialContext(context);
                }
                catch (Exception ex)
                {
                    log.WriteExceptionLog(ex, delegate (FormatMessageHandler m) {
                        m(
                            "用户会话上下文 ProcessContextLoaded exception：listenerClass={0}, contextKey={1}"
                            , listner.GetType().AssemblyQualifiedName
                            , context.ContextKey);
                    });
                }
            }
        }
        /// <summary>
        /// Tells every listener, in registration order, that the context has been loaded.
        /// </summary>
        public void ProcessContextLoaded(SessionContext context)
        {
            foreach (ISessionContextInitialListener listner in _listeners)
            {
                try
                {
                    listner.ContextLoaded(context);
                }
                catch (Exception ex)
                {
                    log.WriteExceptionLog(ex, delegate (FormatMessageHandler m) {
                        m(
                            "用户会话上下文 ProcessContextLoaded exception：listenerClass={0}, contextKey={1}"
                            , listner.GetType().AssemblyQualifiedName
                            , context.ContextKey);
                    });
                }
            }
        }
        /// <summary>
        /// Receives plain identifiers instead of a SessionContext, so the log message uses the
        /// contextKey argument directly.
        /// </summary>
        public void ProcessContextUnloaded(string userCode, string contextKey, int unloadReason)
        {
            foreach (ISessionContextInitialListener listner in _listeners)
            {
                try
                {
                    listner.ContextUnloaded(userCode, contextKey, unloadReason);
                }
                catch (Exception ex)
                {
                    log.WriteExceptionLog(ex, delegate (FormatMessageHandler m){
                        m(
                            "用户会话上下文 ProcessContextUnloaded exception：listenerClass={0}, contextKey={1}"
                            , listner.GetType().AssemblyQualifiedName
                            , contextKey);
                    });
                }
            }
        }

        /// <summary>
        /// 注册一个安全服务用户会话上下文初始化侦听类
        /// </summary>
        /// <param name="listenerClass">指定的 ISessionContextInitialListener 实现类</param>
        private void RegisterListener(String listenerClass)
        {
            try
            {
                // Unless the type lives in the calling assembly or mscorlib, the name must be
                // assembly-qualified ("Type, Assembly"); an unknown name gives null.
                Type clazz = Type.GetType(listenerClass);
                // A type that does not implement the interface is only logged here. The as-cast
                // below then yields null, the exception that follows is caught at the end, and
                // nothing is added to the list.
                if (!typeof(ISessionContextInitialListener).IsAssignableFrom(clazz))
                {
                    log.WriteTraceLog(LogLevel.Info, delegate(FormatMessageHandler m) {
                        m("用户会话上下文 RegisterListener fail：type not valid, listenerClass={0}, AssemblyQualifiedName is {1}"
                            , listenerClass
                            , clazz.AssemblyQualifiedName);
                    });
                }
                ISessionContextInitialListener listener = null;
                // Needs a public parameterless constructor; any failure from CreateInstance ends
                // in the catch below.
                listener = Activator.CreateInstance(clazz) as ISessionContextInitialListener;
                // Skips a type that is already registered. A handler listed twice, or one naming
                // the built-in default, is kept once and holds its first position.
                if (Exists(listener) == false)
                {
                    _listeners.Add(listener);
                    log.WriteTraceLog(LogLevel.Verbose, delegate(FormatMessageHandler m) {
                        m("用户会话上下文，已加载 ISessionContextInitialListener: {0}", listenerClass);
                    });
                }
            }
            catch (Exception ex)
            {
                log.WriteExceptionLog(ex, delegate (FormatMessageHandler m){
                        m("用户会话上下文 RegisterListener exception：listenerClass={0}", listenerClass);
                    });
            }
        }
        /// <summary>
        /// 检查是否包含此处理类
        /// </summary>
        /// <param name="listener"></param>
        /// <returns></returns>
        private bool Exists(ISessionContextInitialListener listener)
        {
            // Compares exact runtime types, so a subclass of a registered listener counts as a new
            // entry.
            Type listenerClass = listener.GetType();

            foreach (ISessionContextInitialListener li in _listeners)
            {
                if (li.GetType() == listenerClass)
                {
                    return true;
                }
            }
            return false;
        }
        private void RegisterInternalListener()
        {
            // Registered before the configuration handlers, so when it loads it sits first in the
            // list.
            RegisterListener("VALRELIO.Services.Identification.DefaultSessionContextInitialListener, VALRELIO.Services.Identification.Context");
        }
        private void PrepareListeners()
        {
            log.WriteTraceLog(LogLevel.Verbose, "用户会话上下文，开始加载 ISessionContextInitialListener");
            // Starts from an empty list; this method runs only from the private constructor.
            _listeners.Clear();
            RegisterInternalListener();

            //读取配置文件中需要被侦听上下文初始事件的侦听类
            try
            {
				// A missing section returns null and leaves only the built-in listener.
				XmlElement xmlElement = (XmlElement)VALRELIOConfigurationManager.GetSection("userInitialListener");
                if (xmlElement != null)
                {
                    XmlDocument xmlDocument = xmlElement.OwnerDocument;
                    XmlNamespaceManager ns = new XmlNamespaceManager(xmlDocument.NameTable);
                    // Binds a prefix to the section's own namespace. XPath names without a prefix
                    // match only elements in no namespace, so handlers in a namespaced section
                    // would otherwise not be found.
                    ns.AddNamespace("ns", xmlElement.NamespaceURI);
                    XmlNodeList nodes = xmlElement.SelectNodes("ns:handlers/ns:handler", ns);
                    foreach (XmlElement xmlHandler in nodes)
                    {
                        // Each handle-class value is passed on as a type name. RegisterListener
                        // catches its own errors, so one bad entry does not stop the later ones.
                        String listenerClass = xmlHandler.GetAttribute("handle-class");
                        RegisterListener(listenerClass);
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures while reading or querying the section; listeners registered
                // before the failure stay in the list.
                log.WriteExceptionLog(ex, "用户会话上下文 PrepareListeners exception");
            }
        }
    }
}
