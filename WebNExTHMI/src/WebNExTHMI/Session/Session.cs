using System;
using System.Collections.Generic;
using System.Linq;
using WebNExTHMI.PlatformComponents;

namespace WebNExTHMI.Session
{
    /// <summary>
    /// What one connected client has open: its screens, maps and recipes by the ids it gave them,
    /// and its local variables' expressions. Expressions of server tags are evaluated once for all
    /// clients, in the global bucket.
    /// </summary>
    public class Session : IDisposable
    {
        public static readonly ExpressionBucket GlobalExpressionBucket = new ExpressionBucket();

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

        /// <summary>The parameter file a screen of this session was last opened with.</summary>
        public string ParameterPath { get; set; }

        /// <summary>The parameter file of the session path: the one the session keeps.</summary>
        public string GetParameterPath(string fullSessionPath) => ParameterPath;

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
