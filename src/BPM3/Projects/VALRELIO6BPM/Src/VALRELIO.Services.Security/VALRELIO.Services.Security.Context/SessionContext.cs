/*
 * Keeps a per-user session context for an ASP.NET application in MemoryCache.Default, keyed by
 * user code plus ASP.NET session ID. Initial builds a context from a login token, lets the
 * registered listeners adjust it, caches it with a sliding expiration, and then reports it as
 * loaded. Current finds the cached context for the authenticated request user and refreshes its
 * cache entry once less than half of the expiration window is left. Uninitial and Unload remove
 * the cache entry and notify the listeners; a cache expiry callback runs that same path. The
 * organization context is reloaded lazily and is throttled by a configured interval.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Security;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Globalization;

using VALRELIO.Runtime.Common.Context;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.Config;
using VALRELIO.Services.Identification.Context;

namespace VALRELIO.Services.Identification
{
    /// <summary>
    /// 用户会话上下文
    /// 加载的用户会话上下文会自动缓存到 Cache，默认 30 分钟后未经访问的用户会话上下文将缓存失效
    /// </summary>
    [Serializable]
    public class SessionContext
    {
        /// <summary>
        /// Holds the identity fields and the key/value bag (UserID, LoginTime, UserHostAddress)
        /// that the identity properties of this wrapper read from.
        /// </summary>
        private VALRELIO.Runtime.Common.Context.SessionContext _internalContext;

        /// <summary>
        /// Built around _preferences in the constructor, so preferences added later through
        /// InitSetPreferences show up in this section as well.
        /// </summary>
        private CurrentUserPreferenceSection _userPreference;
        private List<UserPreference> _preferences;

        /// <summary>
        /// Set to the local time plus the sliding expiration on each UpdateCache; Current compares
        /// it with the clock to decide when to refresh.
        /// </summary>
        private DateTime _contextExpireTime;

        /// <summary>
        /// 当前用户上下文对象 Cache Key
        /// </summary>
        private string _contextKey;

        /// <summary>
        /// Stays null when the context is built with the string-based constructor; only the token
        /// constructor assigns it.
        /// </summary>
        private IContextUserToken _userToken;


        /// <summary>
        /// Filled by InitSetUserOrgContext or by a reload inside UserOrgContext; while it is null
        /// the getter never calls the loader.
        /// </summary>
        private OrgContext _userOrgContext;
        /// <summary>
        /// 会话状态数据
        /// </summary>
        private Hashtable _sessionHashTable = new Hashtable();

        public VALRELIO.Runtime.Common.Context.SessionContext InternalContext
        {
            get
            {
                return _internalContext;
            }
        }

        public string ContextKey { get { return _contextKey; } }
        public DateTime ContextExpireTime { get { return _contextExpireTime; } }
        public DateTime LastTokenShakeHandsTime { get; set; }
        /// <summary>
        /// Writing a value into the ASP.NET session keeps its SessionID stable across requests,
        /// because ASP.NET keeps issuing new IDs until something is stored. The cache key built
        /// below includes that ID.
        /// </summary>
        public SessionContext(string userCode, string userName, string userID, int langID)
        {
            if (HttpContext.Current != null)
            {
                var _session = HttpContext.Current.Session;
                if (_session != null)
                {
                    _session["JustForGetSessionID"] = string.Empty;
                }
            }
            _preferences = new List<UserPreference>();
            _userPreference = new CurrentUserPreferenceSection(_preferences);

            // Falls back to 2052 when langID is zero or negative, or when CultureInfo throws
            // CultureNotFoundException. For example, langID 0 or an unknown ID gives 2052, and
            // 1033 is kept.
            int verifiedLangID = 2052;
            try
            {
                if (langID > 0 && (CultureInfo.GetCultureInfo(langID) != null))
                {
                    verifiedLangID = langID;
                }
            }
            catch (CultureNotFoundException)
            {
            }

            // Outside an HTTP request the address is recorded as "(local)".
            string remoteAddress = null;
            if (HttpContext.Current != null)
            {
                remoteAddress = HttpContext.Current.Request.UserHostAddress;
            }
            else
            {
                remoteAddress = "(local)";
            }
            // The key embeds both the user code and the current session ID, so the same user in
            // two browser sessions gets two separate cache entries.
            _contextKey = GetSessionContextCacheKey(userCode);
            // Null userID and userName become empty strings, but userCode is stored exactly as
            // passed.
            _internalContext = new VALRELIO.Runtime.Common.Context.SessionContext(userID ?? "", verifiedLangID, _contextKey);
            _internalContext.LangID = verifiedLangID;
            _internalContext.UserCode = userCode;
            _internalContext.UserName = userName ?? "";
            _internalContext.SetValue("UserID", userID ?? "");
            _internalContext.SetValue("LoginTime", DateTime.Now);
            _internalContext.SetValue("UserHostAddress", remoteAddress);
        }

        /// <summary>
        /// 获取用户登录过程中的令牌
        /// </summary>
        public IContextUserToken UserToken
        {
            get { return _userToken; }
        }

        /// <summary>
        /// Delegates to the string constructor with the token's fields and then keeps the token for
        /// UserToken.
        /// </summary>
        public SessionContext(IContextUserToken userToken)
            : this(userToken.UserCode, userToken.UserName, userToken.UserID, userToken.LangID)
        {
            _userToken = userToken;
        }
        #region 待确定其他字段
        public string UserHostAddress
        {
            get
            {
                // Reads the address that the constructor stored in the value bag.
                return (string)_internalContext.GetValue("UserHostAddress");
            }
        }
        #endregion

        #region 用户身份识别信息：UserCode, UserName, ID, LangID, LoginTime

        public string UserCode
        {
            get
            {
                return _internalContext.UserCode;
            }
        }
        public string UserName
        {
            get
            {
                return _internalContext.UserName;
            }
        }
        public string UserID
        {
            get
            {
                return _internalContext.UserID;
            }
        }


        public int LangID
        {
            get
            {
                return _internalContext.LangID;
            }
        }

        public DateTime LoginTime
        {
            get
            {
                // Casts the value the constructor stored under "LoginTime"; it is local time from
                // DateTime.Now.
                return (DateTime)_internalContext.GetValue("LoginTime");
            }
        }
        #endregion


        /// <summary>
        /// Starts at DateTime.MinValue, so the first read of UserOrgContext always goes past the
        /// interval check.
        /// </summary>
        public DateTime OrgContextLastUpdateTime { get; set; }
        /// <summary>
        /// Returns the cached org context and, when a loader is registered, reloads it if the
        /// loader says it is stale. Checks are throttled: with an interval of 5, a check at 10:00
        /// stamps the time, a read at 10:03 returns the cached value because 10:05 is later than
        /// 10:03, and a read at 10:06 asks the loader again. An interval of 0 or less asks the
        /// loader on every read.
        /// </summary>
        public OrgContext UserOrgContext
        {
            get
            {
                if (_userOrgContext != null && OrgContext.OrgContextLoader != null)
                {
                    if (OrgContextUpdateInterval > 0)
                    {
                        if (this.OrgContextLastUpdateTime.AddMinutes(OrgContextUpdateInterval) > DateTime.Now)
                        {
                            return _userOrgContext;
                        }
                    }

                    // The stamp is set before asking the loader, so a failed or negative check
                    // still waits out the next interval.
                    this.OrgContextLastUpdateTime = DateTime.Now;
                    if (OrgContext.OrgContextLoader.NeedUpdate(_userOrgContext.UserID, _userOrgContext.LastUpdateTime))
                    {
                        OrgContext orgCtx = OrgContext.OrgContextLoader.LoadUserOrgContext(this.UserCode);
                        if (orgCtx != null)
                        {
                            // Stamped in UTC, and this value is what later NeedUpdate calls
                            // receive.
                            orgCtx.LastUpdateTime = DateTime.UtcNow;
                            // Copies the reloaded name and ID into the internal context, swaps in
                            // the new org context, and re-puts this object in the cache, which
                            // also restarts the sliding expiration.
                            InitSetUserName(orgCtx.UserName);
                            InitSetUserID(orgCtx.UserID.ToString());
                            InitSetUserOrgContext(orgCtx);
                            UpdateCache();
                        }
                        else
                        {
                            // When the loader returns null, the old org context is kept and
                            // returned.
                            var lgr = VALRELIOLogManager.GetLogger(typeof(SessionContext));
                            lgr.WriteTraceLog(LogLevel.Warn, "用户会话上下文 Get SessionContext.OrgContex fail: orgCtx=null");
                        }
                    }
                    else
                    {
                        var lgr = VALRELIOLogManager.GetLogger(typeof(SessionContext));
                        lgr.WriteTraceLog(LogLevel.Verbose, "用户会话上下文 Get SessionContext.OrgContex: NeedUpdate=false");
                    }
                }
                else
                {
                    var lgr = VALRELIOLogManager.GetLogger(typeof(SessionContext));
                    if (_userOrgContext == null)
                    {
                        lgr.WriteTraceLog(LogLevel.Verbose, "用户会话上下文 Get SessionContext.OrgContex: _userOrgContext=null");
                    }
                    else
                    {
                        lgr.WriteTraceLog(LogLevel.Verbose, "用户会话上下文 Get SessionContext.OrgContex: OrgContext.OrgContextLoader=null");
                    }
                }
                return _userOrgContext;
            }
        }

        public CurrentUserPreferenceSection UserPreference
        {
            get
            {
                return _userPreference;
            }
        }

        public List<UserPreference> Preferences
        {
            get { return _preferences; }

        }

        /// <summary>
        /// Reading a missing name returns null rather than throwing.
        /// </summary>
        public object this[string sessionName]
        {
            get
            {
                if (_sessionHashTable.ContainsKey(sessionName))
                {
                    return _sessionHashTable[sessionName];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Remove followed by Add overwrites an existing entry; Hashtable.Add alone would
                // throw on a duplicate key.
                if (_sessionHashTable.ContainsKey(sessionName))
                {
                    _sessionHashTable.Remove(sessionName);
                }
                _sessionHashTable.Add(sessionName, value);

                // Every assignment re-puts the context into the cache, which resets its sliding
                // expiration and ContextExpireTime.
                UpdateCache();
            }
        }

        /// <summary>
        /// 清理会话中的所有数据
        /// </summary>
        public void ClearSession()
        {
            // Unlike the indexer setter, this does not touch the cache entry or its expiration.
            _sessionHashTable.Clear();
        } 

        /// <summary>退出
        /// 
        /// </summary>
        public void SignOut()
        {
            // Forms authentication is signed out only when the request's authenticated name equals
            // this context's UserCode. The cached context is uninitialized in every case, so a
            // reused session ID cannot pick up a previous user's context.
            try
            {
                if (FormsAuthentication.IsEnabled)
                {
                    if (HttpContext.Current != null
                        && HttpContext.Current.User != null
                        && HttpContext.Current.User.Identity.IsAuthenticated
                        && HttpContext.Current.User.Identity.Name == this.UserCode)
                    {
                        FormsAuthentication.SignOut();
                    }
                    // 2009-09-24
                    //  1. 用户退出并关闭IE,SessionID 可能会继续使用
                    //  2. 由于保存到服务器上的用户会话上下文没有被清理 SessionContext.Uninitial(userSessionCtx); 
                    //  3. 则再次登录到系统的时候仍旧可以获取旧的用户会话上下文信息，导致多人会话身份信息冲突
                    Uninitial(this);
                }
                else
                {
                    Uninitial(this);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 初始化 Session 上下文的设置用户的偏好设置数据
        /// </summary>
        /// <param name="preferences">用户偏好（个人设置）配置项数据</param>
        public void InitSetPreferences(List<UserPreference> preferences)
        {
            // Appends to the existing list, so calling this more than once accumulates entries.
            foreach (UserPreference pref in preferences)
            {
                _preferences.Add(pref);
            }
        }

        public void InitSetUserID(string userID)
        {
            // Writes the "UserID" entry of the value bag; the UserID property reads
            // _internalContext.UserID instead.
            _internalContext.SetValue("UserID", userID);
        }

        public void InitSetUserName(string userName)
        {
            _internalContext.UserName = userName;
        }

        public void InitSetLangID(int langID)
        {
            // Writes a "LangID" entry into the value bag through SetValue, while the LangID
            // property reads _internalContext.LangID.
            _internalContext.SetValue("LangID", langID);
        }

        public void InitSetUserOrgContext(OrgContext orgContext)
        {
            _userOrgContext = orgContext;
        }

        private void UpdateCache()
        {
            // 从配置文件中读取上下文对象的缓存过期时间，默认 30 分钟
            string _configValue = _getConfig(CONFIG_KEY_SESSION_CTX_SLIDING_EXPIRATION);
            // A missing setting means 30 minutes. A value that cannot be parsed leaves 0, because
            // Int32.TryParse sets its output to 0 on failure.
            string _expiredTime = _configValue ?? "30";
            int _iExpiredTime = 30;
            Int32.TryParse(_expiredTime, out _iExpiredTime);


            // 最后访问时间开始计时
            _contextExpireTime = DateTime.Now.AddMinutes(_iExpiredTime);
            // 创建 缓存插入选项
            System.Runtime.Caching.CacheItemPolicy policy = new System.Runtime.Caching.CacheItemPolicy();
            // Sliding expiration: each Set or cache read restarts the window, so only a context
            // left untouched for the whole period is dropped.
            policy.SlidingExpiration = TimeSpan.FromMinutes(_iExpiredTime);
            // 设置上下文对象缓存失效回调函数
            policy.UpdateCallback = new System.Runtime.Caching.CacheEntryUpdateCallback((e) =>
            {
                string userCode = UserCodeFromSessionContextCacheKey(e.Key);
                if (String.IsNullOrEmpty(userCode) == false)
                {
                    if (e.Source.Contains(e.Key))
                    {
                        SessionContext userSessionCtx = e.Source.Get(e.Key) as SessionContext;
                        SessionContext.Uninitial(userSessionCtx);
                    }
                    else
                    {
                        SessionContext.Unload(userCode, e.Key);
                    }
                }
            });
            // 设置缓存对象
            System.Runtime.Caching.MemoryCache.Default.Set(this.ContextKey, this, policy);
        }

        public void Refresh()
        {
            UpdateCache();
        }

        
        /// <summary>
        /// Takes the ID from the live session first and falls back to the ASP.NET_SessionId cookie.
        /// It returns an empty string when there is no HTTP context or no ID, so every context
        /// built outside a request shares one key per user.
        /// </summary>
        private static string GetSessionId()
        {
            var _httpContext = HttpContext.Current;
            if (_httpContext == null) return String.Empty;
            if (_httpContext.Session != null && String.IsNullOrEmpty(_httpContext.Session.SessionID) == false)
            {
                return _httpContext.Session.SessionID;
            }
            HttpCookie sessionCookie = _httpContext.Request.Cookies["ASP.NET_SessionId"];
            if (sessionCookie == null || String.IsNullOrEmpty(sessionCookie.Value))
            {
                return String.Empty;
            }
            else
            {
                return sessionCookie.Value;
            }
        }

        /// <summary>
        /// Recomputed on every read, because it depends on the current request's session ID.
        /// </summary>
        public static string CacheKeyPrefix
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append(VALRELIO_SERVICES_IDENTIFICATION_USER_CONTEXT_CACHE_KEY_PREFIX);
                sb.AppendFormat(".SessionID[{0}]", GetSessionId());
                return sb.ToString();
            }
        }

        /// <summary>
        /// For example, user code "alice" with session ID "abc" gives
        /// "User[$alice$]Cache.Id.SessionContext..SessionID[abc]"; the prefix ends in a dot and the
        /// appended part starts with one.
        /// </summary>
        public static string GetSessionContextCacheKey(string userCode)
        {
            return string.Format("User[${0}$]{1}", userCode, CacheKeyPrefix);
        }

        /// <summary>
        /// Reverses GetSessionContextCacheKey by taking the text between "[$" and "$]". For the key
        /// above, "[$" is at index 4 and "$]" at index 11, so Substring(6, 5) returns "alice".
        /// </summary>
        public static string UserCodeFromSessionContextCacheKey(string cacheKey)
        {
            int iPosBegin = cacheKey.IndexOf("[$");
            int iPosEnd = cacheKey.IndexOf("$]");
            return cacheKey.Substring(iPosBegin + 2, iPosEnd - iPosBegin - 2);
        }
        /// <summary>
        /// One shared listener manager receives every initial, loaded, uninitial and unloaded event
        /// raised by this class.
        /// </summary>
        private static SessionContextInitialListenerManager _listenerManager = SessionContextInitialListenerManager.Instance;

        public static SessionContext Initial(IContextUserToken token)
        {
            SessionContext newContext = new SessionContext(token);


            // Initial listeners run before the context is cached, so changes they make are part of
            // the first cached copy.
            _listenerManager.ProcessContextInitial(newContext);

            var lgr = VALRELIOLogManager.GetLogger(typeof(SessionContext));
            lgr.WriteTraceLog(LogLevel.Verbose, delegate(FormatMessageHandler m) {
                m("用户会话上下文 SessionContext.Initial:UserCode={0},ContextKey={1}"
                    , newContext.UserCode
                    , newContext.ContextKey);
            });
            lgr.WriteTraceLog(LogLevel.Verbose, delegate (FormatMessageHandler m) {
                m("用户会话上下文 SessionContext.Initial:ASP.NET Session ID={0}"
                    , GetSessionId());
            });
            // Caching happens before the loaded event, so loaded listeners can already find this
            // context through Current.
            newContext.UpdateCache();


            _listenerManager.ProcessContextLoaded(newContext);
            
            return newContext;
        }
        /// <summary>
        /// Does nothing for a null or empty key, or for a key that is not in the cache.
        /// </summary>
        private static void _removeContextCache(string contextKey)
        {
            if (String.IsNullOrEmpty(contextKey))
            {
                return;
            }

            var cache = System.Runtime.Caching.MemoryCache.Default;
            if (cache.Contains(contextKey))
            {
                cache.Remove(contextKey);
            }
        }
        private static VALRELIO.Runtime.Common.Cache.ICache GetCache()
        {
            return VALRELIO.Runtime.Common.Cache.CacheFactory.GetInstance("$_VALRELIOWebSessionContext_$");
        }

        /// <summary>
        /// A null context is ignored. Otherwise the uninitial listeners are told first, and the
        /// cache entry is removed and reported through Unload afterwards.
        /// </summary>
        public static void Uninitial(SessionContext context)
        {
            if (context != null)
            {
                _listenerManager.ProcessContextUninitial(context);

                SessionContext.Unload(context.UserCode, context.ContextKey);
            }
        }

        /// <summary>
        /// The call is logged even when the key is empty, but an empty key stops it before the
        /// cache removal and the unloaded notification.
        /// </summary>
        public static void Unload(string userCode, string contextKey)
        {
            var lgr = VALRELIOLogManager.GetLogger(typeof(SessionContext));

            lgr.WriteTraceLog(LogLevel.Verbose, delegate(FormatMessageHandler m) {
                    m("用户会话上下文 SessionContext.Unload:UserCode={0},ContextKey={1}"
                        , userCode
                        , contextKey);
                });

            if (String.IsNullOrEmpty(contextKey)) { return; }
            _removeContextCache(contextKey);
            _listenerManager.ProcessContextUnloaded(userCode, contextKey, 0);
        }

        /// <summary>
        /// Public and mutable, so assigning it changes the key format for every context built
        /// afterwards.
        /// </summary>
        public static string VALRELIO_SERVICES_IDENTIFICATION_USER_CONTEXT_CACHE_KEY_PREFIX = "Cache.Id.SessionContext.";
        public static string VALRELIO_SERVICES_IDENTIFICATION_SERVER_DATASOURCE_VALRELIO = "VALRELIO";
        static int? _orgContextUpdateInterval = null;
        /// <summary>
        /// Read from configuration once and kept for the life of the process. A missing setting
        /// parses "5", so 5 minutes; a value that cannot be parsed leaves 0, which makes
        /// UserOrgContext consult the loader on every read.
        /// </summary>
        private static int OrgContextUpdateInterval
        {
            get
            {
                if (_orgContextUpdateInterval == null)
                {
                    string _configValue = _getConfig(CONFIG_KEY_ORG_CONTEXT_CACHE_REFRESH_INTERVAL);
                    string _interval = _configValue ?? "5";
                    int _iInterval = 10;
                    Int32.TryParse(_interval, out _iInterval);
                    _orgContextUpdateInterval = _iInterval;
                    return _orgContextUpdateInterval.Value;
                }
                else
                {
                    return _orgContextUpdateInterval.Value;
                }
            }
        }
        private static string _getConfig(string key)
        {
            return System.Configuration.ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Once built, this static context is returned for every caller in every request, and the
        /// configuration is not read again.
        /// </summary>
        private static SessionContext _tempSessionContext = null;
        /// <summary>
        /// 获取当前用户上下文对象
        /// </summary>
        public static SessionContext Current
        {
            get
            {
                // The static context wins over the request user and is never placed in the cache.
                if (_tempSessionContext != null) { return _tempSessionContext; }
                string temp_user_context = _getConfig("TempSessionContext");
                if (!String.IsNullOrEmpty(temp_user_context))
                {
                    if (_tempSessionContext == null)
                    {
                        // 可能有些应用程序是无法直接访问上下文常量类类的静态成员，
                        // 此时，可以在配置文件中定义 TempSessionContext
                        // 作为配用户会话上下文
                        string[] temp_context_info = temp_user_context.Split(',');
                        _tempSessionContext = new SessionContext(temp_context_info[0], temp_context_info[1], temp_context_info[2], 2052);
                    }
                    return _tempSessionContext;
                }
                string userCode = GetCurrentUserCode();
                // A null return here means no authenticated user, so Current is null as well.
                if (userCode == null){ return null;}
                string contextCacheKey = GetSessionContextCacheKey(userCode);

                var cache = GetCache();

                object contextCacheObject = null;
                // Only MemoryCache.Default is queried; a missing entry means Initial was never
                // called for this user and session, or the entry has expired or been unloaded.
                contextCacheObject = System.Runtime.Caching.MemoryCache.Default.Get(contextCacheKey);
                
                if (contextCacheObject != null)
                {
                    //
                    //  判断用户会话上下文在服务器上保留的时间超过一半时间
                    //  则重新刷新用户会话上下文
                    //
                    SessionContext ctx = (SessionContext)contextCacheObject;
                    // 从配置文件中读取上下文对象的缓存过期时间，默认 30 分钟
                    string _configValue = _getConfig(CONFIG_KEY_SESSION_CTX_SLIDING_EXPIRATION);
                    string _expiredTime = _configValue ?? "30";
                    int _iExpiredTime = 30;
                    Int32.TryParse(_expiredTime, out _iExpiredTime);

                    // Refreshes once less than half of the window is left. With 30 minutes the
                    // threshold is 15: an entry expiring in 10 minutes is re-put, and one expiring
                    // in 20 minutes is left as it is. Integer division makes 25 minutes give 12.
                    if (DateTime.Now.AddMinutes(_iExpiredTime / 2) > ctx.ContextExpireTime)
                    {
                        ctx.Refresh();
                    }
                    return ctx;
                }
                else
                {
                    var lgr = VALRELIOLogManager.GetLogger(typeof(SessionContext));

                    lgr.WriteTraceLog(LogLevel.Verbose, delegate(FormatMessageHandler m) {
                        m("用户会话上下文 Get SessionContext.Current fail: userCode = {0}"
                            , userCode);
                    });
                    lgr.WriteTraceLog(LogLevel.Verbose, delegate(FormatMessageHandler m){
                        m("用户会话上下文 Get SessionContext.Current fail: contextCacheObject = null");
                    });
                    lgr.WriteTraceLog(LogLevel.Verbose, delegate(FormatMessageHandler m) {
                        m("用户会话上下文 Get SessionContext.Current fail: contextCacheKey = {0}"
                            , contextCacheKey);
                    });
                    lgr.WriteTraceLog(LogLevel.Verbose, delegate(FormatMessageHandler m) {
                        m("用户会话上下文 Get SessionContext.Current fail: Asp.NET SessionID = {0}"
                            , GetSessionId());
                    });
                    return null;
                }
            }
        }



        /// <summary>
        /// 获取当前用户代码,如果未登陆就返回null
        /// </summary>
        /// <returns>用户代码</returns>
        internal static string GetCurrentUserCode()
        {
            // Returns null when there is no HTTP context or user, or when the user is not
            // authenticated, and logs which of these cases applied.
            string strTemp = null;
            if (HttpContext.Current == null
                || HttpContext.Current.User == null
                || HttpContext.Current.User.Identity.IsAuthenticated == false)
            {
                var lgr = VALRELIOLogManager.GetLogger(typeof(SessionContext));
                if (HttpContext.Current == null)
                {
                    lgr.WriteTraceLog(LogLevel.Verbose, "用户会话上下文 Get SessionContext.Current fail: HttpContext.Current = null");
                }
                else if (HttpContext.Current.User == null)
                {
                    lgr.WriteTraceLog(LogLevel.Verbose, "用户会话上下文 Get SessionContext.Current fail: HttpContext.Current.User = null");
                }
                else if (HttpContext.Current.User.Identity.IsAuthenticated == false)
                {
                    lgr.WriteTraceLog(LogLevel.Verbose, delegate(FormatMessageHandler m) {
                        m("用户会话上下文 Get SessionContext.Current fail: HttpContext.Current.User.Identity.IsAuthenticated = false, request url={0}"
                        , HttpContext.Current.Request.RawUrl);
                    });
                }
                return null; }

            strTemp = HttpContext.Current.User.Identity.Name;
            // A Windows-style name such as "DOMAIN\Alice" becomes "alice". Names without a
            // backslash, or starting with one, are returned unchanged and not lowercased.
            if (strTemp.IndexOf("\\") > 0)
            {
                strTemp = strTemp.Split('\\')[1].ToLower();
            }
            return strTemp;
        }
        #region 配置项
        /// <summary>
        /// AppSettings key for the sliding expiration in minutes, shared by UpdateCache and
        /// Current.
        /// </summary>
        private const String CONFIG_KEY_SESSION_CTX_SLIDING_EXPIRATION = "VALRELIO.Services.Identification.SessionContext.SlidingExpiration";
        /// <summary>
        /// AppSettings key for the minutes between org-context staleness checks; it is read only
        /// once per process.
        /// </summary>
        private const String CONFIG_KEY_ORG_CONTEXT_CACHE_REFRESH_INTERVAL = "VALRELIO.Services.Identification.SessionContext.OrgContextUpdateInterval";
        #endregion
    }
}
