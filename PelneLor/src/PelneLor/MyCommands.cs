/*
 * Wraps delegates as WPF ICommand objects. ButtonCommand runs a stored action on Execute and asks
 * an optional predicate on CanExecute. MyCommands holds one shared instance that closes the window
 * passed as the command parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace PelneLor
{
    public class MyCommands
    {
        /// <summary>
        /// The parameter must be a Window: any other object throws InvalidCastException on Execute,
        /// and null throws NullReferenceException.
        /// </summary>
        public static readonly ICommand CloseCommand = new ButtonCommand(o => ((System.Windows.Window)o).Close());
    }
    
    public class ButtonCommand : ICommand
    {
        private readonly Action<object> _action;
        private readonly Predicate<object> _predicate;
        private EventHandler CanExecuteChangedInternal;

        public ButtonCommand(Action<object> action) : this(action, null)
        {
            
        }

        public ButtonCommand(Action<object> action, Predicate<object> predicate) {
            // Rejecting null here lets Execute call _action without a null test.
            if (action == null)
            {
                throw new ArgumentException("Cannot initialize InvoiceCommand without passing the Action to execute");
            }
            this._action = action;
            this._predicate = predicate;
        }

        public bool CanExecute(object obj)
        {
            // With no predicate, the command is always enabled.
            return this._predicate == null || this._predicate(obj);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                var handler2 = CanExecuteChangedInternal;
                var handler3 = default(EventHandler);
                var handler1 = default(EventHandler);
                // Lock-free update that builds the combined delegate from the current value and
                // stores it only if no other thread changed the field meanwhile, otherwise
                // retrying with the value CompareExchange returned.
                do
                {
                    handler1 = handler2;
                    handler3 = (EventHandler)System.Delegate.Combine(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange
                        (ref CanExecuteChangedInternal, handler3, handler1);
                } while (handler2 != handler1);
            }
            remove
            {
                var handler2 = CanExecuteChangedInternal;
                var handler3 = default(EventHandler);
                var handler1 = default(EventHandler);
                do
                {
                    handler1 = handler2;
                    // Removing a handler that is not in the list returns the list unchanged, so
                    // the exchange succeeds and the loop ends.
                    handler3 = (EventHandler)System.Delegate.Remove(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange
                        (ref CanExecuteChangedInternal, handler3, handler1);
                } while (handler2 != handler1);
            }
        }

        public void Execute(object obj)
        {
            this._action(obj);
        }
    }
}
