/*
 * Wraps one recipe step, either a bare OPC UA node or a recipe command context, with a callback to
 * run when the step finishes. The constructor builds an identity string once, which Identity then
 * returns without recomputing. Complete runs the stored callback, and IsCommandAction tells the
 * two kinds of step apart.
 */
using System;
using System.Text;
using Opc.Ua;
using Opc.Ua.Utilities;
using UFRecipeExecutionContext;

namespace App.Recipes
{
    internal class RecipeCommandStep
    {
        private readonly NodeId nodeId;
        private readonly RecipeExecutionContext context;
        private readonly Action completionAction;
        /// <summary>
        /// Set only by BuildIdentity during construction, so it never changes afterwards.
        /// </summary>
        private string identity;

        public RecipeCommandStep(NodeId nodeId, Action action)
        {
            this.nodeId = nodeId;
            completionAction = action;
            BuildIdentity();
        }
        public RecipeCommandStep(RecipeExecutionContext context, Action action)
        {
            this.context = context;
            completionAction = action;
            BuildIdentity();
        }
        private void BuildIdentity()
        {
            // Each constructor sets only one of nodeId or context, so this check picks the string
            // format by which constructor was used.
            if (nodeId != null)
            {
                identity = $"Node:{nodeId}";
            }
            else if (context != null)
            {
                switch (context.CommandType)
                {
                    case RecipeCommandType.Show:
                    case RecipeCommandType.Load:
                    case RecipeCommandType.Save:
                    case RecipeCommandType.Remove:
                    case RecipeCommandType.Activate:
                    case RecipeCommandType.Read:
                    case RecipeCommandType.Edit:
                    case RecipeCommandType.ReadAndLoad:
                    case RecipeCommandType.PMMacro:
                        // These command types share the plain type-and-index format.
                        identity = $"Type:{context.CommandType}, Index:{context.Index}";
                        break;
                    case RecipeCommandType.SetValue:
                        identity = $"Type:{context.CommandType}, Index:{context.Index}";
                        break;
                    case RecipeCommandType.SystemMacro:
                        identity = $"Type:{context.CommandType}, Index:{context.Index}";
                        break;
                    case RecipeCommandType.Export:
                    case RecipeCommandType.Import:
                    case RecipeCommandType.Clip:
                        // File-based commands also put FilePathName into the identity.
                        identity = $"Type:{context.CommandType}, Index:{context.Index}, Value:{context.FilePathName}";
                        break;
                    case RecipeCommandType.Delay:
                        identity = $"Type:{context.CommandType}, Index:{context.Index}";
                        break;
                    case RecipeCommandType.Formula:
                        identity = $"Type:{context.CommandType}, Index:{context.Index}, Value:{context.FilePathName}";
                        break;
                    case RecipeCommandType.OPCUA:
                        var value = new StringBuilder();
                        // Each item of context.Values.Values is appended in enumeration order with
                        // no separator, so the items "1" and "2" become "Value:12".
                        using (var e = context.Values.Values.GetEnumerator())
                            while (e.MoveNext())
                            {
                                var v = e.Current;
                                value.Append(v);
                            }
                        identity = $"Type:{context.CommandType}, Index:{context.Index}, Value:{value}";
                        break;
                    default:
                        // Any command type not listed above makes construction fail, so a new enum
                        // member needs its own case here.
                        throw new ArgumentOutOfRangeException("CommandType");
                }
            }
            else
            {
                // Thrown when the constructor was given a null node or a null context.
                throw new InvalidOperationException("Either Guid or RecipeExecutionContext object must be non null");
            }
        }

        /// <summary>
        /// Each call runs the callback again; nothing here stops a repeat call.
        /// </summary>
        public void Complete()
        {
            completionAction();
        }
        public string Identity => identity;
        /// <summary>
        /// True only for steps built from a RecipeExecutionContext.
        /// </summary>
        public bool IsCommandAction => context != null;
    }
}
