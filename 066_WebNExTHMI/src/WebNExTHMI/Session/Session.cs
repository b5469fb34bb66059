using System;
using System.Collections.Generic;
using System.Linq;
using WebNExTHMI.PlatformComponents;

namespace WebNExTHMI.Session
{
    /// <summary>
    /// What one connected client has open: its screens, maps and recipes by the ids it gave them,
    /// its local variables' expressions, and the parameter files its screens are opened with.
    /// Expressions of server tags are evaluated once for all clients, in the global bucket.
    /// </summary>
    public class Session : IDisposable
    {
        public static readonly ExpressionBucket GlobalExpressionBucket = new ExpressionBucket();

        readonly Dictionary<string, string> parameterPaths = new Dictionary<string, string>();

        public Session(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; }

        public ExpressionBucket LocalExpressionBucket { get; } = new ExpressionBucket();

        public Dictionary<string, ScreenData> Screens { get; } = new Dictionary<string, ScreenData>();

        public Dictionary<string, MapData> Maps { get; } = new Dictionary<string, MapData>();

        public Dictionary<string, RecipeData> Recipes { get; } = new Dictionary<string, RecipeData>();

        /// <summary>The pages whose images were sent to the screen detector.</summary>
        public HashSet<string> DetectionPages { get; } = new HashSet<string>();

        /// <summary>Sets the parameter file the screens of a session path are opened with.</summary>
        public void SetParameterPath(string fullSessionPath, string parameterPath)
        {
            lock (parameterPaths)
                parameterPaths[fullSessionPath ?? string.Empty] = parameterPath;
        }

        /// <summary>The parameter file of the session path; null when none was set.</summary>
        public string GetParameterPath(string fullSessionPath)
        {
            lock (parameterPaths)
                return parameterPaths.TryGetValue(fullSessionPath ?? string.Empty, out string path) ? path : null;
        }

        public void Dispose()
        {
            List<IDisposable> open;
            lock (this)
            {
                open = Screens.Values.Cast<IDisposable>().Concat(Maps.Values).Concat(Recipes.Values).ToList();
                Screens.Clear();
                Maps.Clear();
                Recipes.Clear();
            }
            open.ForEach(item => item.Dispose());
            LocalExpressionBucket.Dispose();
        }
    }
}
