using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace ViewModelLib
{
    /// <summary>
    /// Watches PropertyChanged of one source and calls, for each registered property, its
    /// handler with the source. A change event with no property name reaches every handler.
    /// </summary>
    public class PropertyObserver<TPropertySource> : IDisposable where TPropertySource : INotifyPropertyChanged
    {
        readonly Dictionary<string, Action<TPropertySource>> handlers = new Dictionary<string, Action<TPropertySource>>();
        TPropertySource source;

        public PropertyObserver(TPropertySource propertySource)
        {
            if (propertySource == null)
                throw new ArgumentNullException(nameof(propertySource));
            source = propertySource;
            source.PropertyChanged += OnPropertyChanged;
        }

        public PropertyObserver<TPropertySource> RegisterHandler(Expression<Func<TPropertySource, object>> expression, Action<TPropertySource> handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            lock (handlers)
                handlers[GetPropertyName(expression)] = handler;
            return this;
        }

        public PropertyObserver<TPropertySource> UnregisterHandler(Expression<Func<TPropertySource, object>> expression)
        {
            lock (handlers)
                handlers.Remove(GetPropertyName(expression));
            return this;
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            List<Action<TPropertySource>> toCall = new List<Action<TPropertySource>>();
            lock (handlers)
            {
                if (string.IsNullOrEmpty(e.PropertyName))
                    toCall.AddRange(handlers.Values);
                else if (handlers.TryGetValue(e.PropertyName, out Action<TPropertySource> handler))
                    toCall.Add(handler);
            }
            foreach (Action<TPropertySource> handler in toCall)
                handler((TPropertySource)sender);
        }

        static string GetPropertyName(Expression<Func<TPropertySource, object>> expression)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));
            Expression body = expression.Body;
            // A value-type property comes wrapped in a conversion to object.
            if (body is UnaryExpression unary)
                body = unary.Operand;
            if (body is MemberExpression member)
                return member.Member.Name;
            throw new ArgumentException("The expression must name a property of the source.", nameof(expression));
        }

        public void Dispose()
        {
            if (source != null)
                source.PropertyChanged -= OnPropertyChanged;
            source = default(TPropertySource);
            lock (handlers)
                handlers.Clear();
        }
    }
}
