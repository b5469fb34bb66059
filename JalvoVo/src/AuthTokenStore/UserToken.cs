/*
 * Keeps a process-wide registry of login tokens keyed by GUID, capped in size, with optional timed
 * expiry. Lookups always return a token, creating one when absent, and move it to the newest
 * position; removal comes from explicit calls, eviction of the oldest entry or the timer. Both
 * collections are changed together under a lock on the dictionary, so each id appears once in
 * each.
 */
namespace AuthTokenStore {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using static AuthTokenStore.TokenState;

    /// <summary>
    /// 登录鉴权令牌
    /// </summary>
    internal partial class UserToken {

        private static readonly Dictionary<Guid, UserToken> tokens = new Dictionary<Guid, UserToken>();
        /// <summary>
        /// Ids ordered from least to most recently looked up; index 0 is evicted first when the cap
        /// is exceeded.
        /// </summary>
        private static readonly List<Guid> tokenOrder = new List<Guid>();
        private readonly Guid id;
        private readonly Timer expiryTimer;
        private string userName, password;
        private TokenState state;

        /// <summary>
        /// 创建新的登录鉴权令牌
        /// </summary>
        /// <param name="tokenId">令牌唯一标识</param>
        public UserToken(Guid tokenId) : this(tokenId, NotLogged) {}

        /// <summary>
        /// 创建新的登录鉴权令牌
        /// </summary>
        /// <param name="tokenId">令牌唯一标识</param>
        /// <param name="stateId">登录状态标识</param>
        public UserToken(Guid tokenId, TokenState stateId) {
            id = tokenId;
            state = stateId;
            var timeout = JalvoVo.Properties.Settings.Default.AuditExpiringTime;
            // A timeout of zero or less creates no timer, so the token lives until evicted or
            // removed; otherwise a one-shot timer (period -1 disables repeats) fires once and
            // passes the id to OnExpired.
            if (timeout > 0)
                expiryTimer = new Timer(OnExpired, tokenId, TimeSpan.FromMilliseconds(timeout), TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// 令牌唯一标识
        /// </summary>
        public Guid TokenId => id;

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName {
            get => userName;
            set {
                if (Equals(userName, value)) return;
                userName = value;
            }
        }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password {
            get => password;
            set {
                if (Equals(password, value)) return;
                password = value;
            }
        }

        /// <summary>
        /// 登录状态标识
        /// </summary>
        public TokenState StateId {
            get => state;
            set {
                if (Equals(state, value)) return;
                state = value;
            }
        }

        /// <summary>
        /// 通过TokenID查找登录鉴权令牌
        /// 如果没有找到，则创建新实例
        /// </summary>
        /// <param name="tokenId">Token唯一标识</param>
        /// <returns>登录鉴权令牌</returns>
        public static UserToken FromString(string tokenId) {
            // Text that is not a GUID yields null; any valid GUID yields a token, new or existing.
            if (!Guid.TryParse(tokenId, out var value)) return null;
            return FindById(value);
        }

        /// <summary>
        /// 通过TokenID查找登录鉴权令牌
        /// 如果没有找到，则创建新实例
        /// </summary>
        /// <param name="tokenId">Token唯一标识</param>
        /// <returns>登录鉴权令牌</returns>
        public static UserToken FindById(Guid tokenId) {
            lock (tokens) {
                UserToken auth = null;
                if (tokens.ContainsKey(tokenId)) {
                    auth = tokens[tokenId];
                    // Removing the id here and adding it again below moves it to the end of the
                    // order list and disposes the old timer, so each lookup refreshes the position
                    // and replaces the instance.
                    RemoveById(tokenId);
                }
                tokenOrder.Add(tokenId);
                if (auth != null)
                    tokens.Add(tokenId, new UserToken(auth));
                else
                    tokens.Add(tokenId, new UserToken(tokenId));
                // At most one token, the oldest, is evicted per call. With a cap of 2 and order
                // [A, B], looking up C gives [A, B, C], so A is removed. The Count > 1 check keeps
                // the token just added, which sits last, even when the cap is zero or negative.
                if (tokenOrder.Count > 1 && tokenOrder.Count > JalvoVo.Properties.Settings.Default.AuditMaxTokenNum)
                    RemoveById(tokenOrder[0]);
                return tokens[tokenId];
            }
        }

        /// <summary>
        /// 通过TokenId丢弃登录鉴权令牌
        /// </summary>
        /// <param name="tokenId">Token唯一标识</param>
        /// <returns>是否成功移除</returns>
        public static bool RemoveByString(string tokenId) {
            return Guid.TryParse(tokenId, out var value) && RemoveById(value);
        }

        /// <summary>
        /// 通过TokenId丢弃登录鉴权令牌
        /// </summary>
        /// <param name="tokenId">Token唯一标识</param>
        /// <returns>是否成功移除</returns>
        public static bool RemoveById(Guid tokenId) {
            lock (tokens) {
                if (!tokens.ContainsKey(tokenId)) return false;
                var auth = tokens[tokenId];
                auth?.expiryTimer?.Dispose();
                tokenOrder.Remove(tokenId);
                tokens.Remove(tokenId);
                return true;
            }
        }

        /// <summary>
        /// 丢弃所有登录鉴权令牌
        /// </summary>
        public static void RemoveAll() {
            lock (tokens) {
                // Keys are copied first because RemoveById changes the dictionary during the loop;
                // it can take the lock again since this thread already holds it.
                foreach (var token in tokens.Keys.ToList())
                    RemoveById(token);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread with the id given to the timer, removing whatever entry is
        /// held under that id.
        /// </summary>
        private void OnExpired(object state) => RemoveById((Guid) state);
    }
}
