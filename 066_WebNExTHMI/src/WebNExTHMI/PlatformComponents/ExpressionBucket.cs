using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Opc.Ua;
using OPCUAViewModel;
using Utilities.Converters;

namespace WebNExTHMI.PlatformComponents {
    /// <summary>
    /// Queues parse, release and evaluate requests from any thread and handles them on one
    /// background task, reporting results through events raised on that task.
    /// </summary>
    public class ExpressionBucket : IDisposable {

        private Dictionary<OPCUAEntityReference, Tuple<ExpressionValueConverter, object, bool, Dictionary<string, object>>> calculateExpressions = new Dictionary<OPCUAEntityReference, Tuple<ExpressionValueConverter, object, bool, Dictionary<string, object>>>();
        private Dictionary<OPCUAEntityReference, ExpressionValueConverter> expressions = new Dictionary<OPCUAEntityReference, ExpressionValueConverter>();
        private Dictionary<OPCUAEntityReference, ExpressionValueConverter> outputExpressions = new Dictionary<OPCUAEntityReference, ExpressionValueConverter>();
        private bool taskStarted = false;
        private bool disposedValue = false;
        private object threadLockTimers = new Object();
        private AutoResetEvent resetEvent = new AutoResetEvent(false);
        private Task expressionsTask;

        public event EventHandler<ExpressionEvent> ParserErrorEvent;
        /// <summary>
        /// Handlers always receive null as sender; the reference and converter travel in the event
        /// argument.
        /// </summary>
        private void OnParserError(ExpressionEvent e) =>  ParserErrorEvent?.Invoke(null, e);
        public event EventHandler<ExpressionEvent> ParsedFormula;
        private void OnParsedFormula(ExpressionEvent e) => ParsedFormula?.Invoke(null, e);
        public event EventHandler<ExpressionEvent> ExpressionEvaluated;
        private void OnExpressionEvaluated(ExpressionEvent e) => ExpressionEvaluated?.Invoke(null, e);

        public ExpressionBucket() {
            this.RunTask();
        }

        public void AddExpression(OPCUAEntityReference reference, ExpressionValueConverter converter) {
            this.RunTask();

            lock (threadLockTimers) {
                // A second add for a reference already waiting is ignored, keeping the first
                // converter until the worker takes it.
                if (this.expressions.ContainsKey(reference) == false) {
                    this.expressions.Add(reference, converter);
                    this.resetEvent.Set();
                }
            }
        }
        public void RemoveExpression(OPCUAEntityReference reference, ExpressionValueConverter converter) {
            lock (threadLockTimers) {
                // A second release for a reference already waiting is ignored, so a converter is
                // disposed only once per batch.
                if(this.outputExpressions.ContainsKey(reference) == false) {
                    this.outputExpressions.Add(reference, converter);
                    this.resetEvent.Set();
                }
            }
        }

        public void CalculateExpression(OPCUAEntityReference reference, ExpressionValueConverter converter, object value, Dictionary<string, object> mapDynamics, bool convertBack = false) {
            lock (threadLockTimers) {
                // Only the newest request per reference is kept; an older value not yet evaluated
                // is replaced, so intermediate values may never be reported.
                if (this.calculateExpressions.ContainsKey(reference)) {
                    this.calculateExpressions.Remove(reference);
                }

                this.calculateExpressions.Add(reference, new Tuple<ExpressionValueConverter, object, bool, Dictionary<string, object>>(converter, value, convertBack, mapDynamics));
                this.resetEvent.Set();
            }
        }
        private void RunTask() {
            lock (threadLockTimers) {
                // The flag is set under the lock so that concurrent callers start only one worker
                // task.
                if (this.taskStarted) {
                    return;
                }

                this.taskStarted = true;
            }

            // The loop pins the invariant culture on its own worker thread so ParseFormula and
            // Convert read and write numbers the same way whatever the server culture is.
            this.expressionsTask = Task.Run(() => {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                // One wake-up drains every pending request, so many Set calls before the worker
                // runs produce a single pass, not one pass per call.
                while (this.disposedValue == false) {
                    this.resetEvent.WaitOne();

                    Dictionary<OPCUAEntityReference, ExpressionValueConverter> clone = null;
                    Dictionary<OPCUAEntityReference, ExpressionValueConverter> clone2 = null;
                    Dictionary<OPCUAEntityReference, Tuple<ExpressionValueConverter, object, bool, Dictionary<string, object>>> clone1 = null;

                    lock (threadLockTimers) {
                        if (this.expressions.Count > 0) {
                            clone = new Dictionary<OPCUAEntityReference, ExpressionValueConverter>(this.expressions);
                            this.expressions.Clear();
                        }

                        if (this.outputExpressions.Count > 0) {
                            clone2 = new Dictionary<OPCUAEntityReference, ExpressionValueConverter>(this.outputExpressions);
                            this.outputExpressions.Clear();
                        }

                        if (this.calculateExpressions.Count > 0) {
                            clone1 = new Dictionary<OPCUAEntityReference, Tuple<ExpressionValueConverter, object, bool, Dictionary<string, object>>>();

                            // Each map is copied so the worker can evaluate outside the lock
                            // without a caller changing a dictionary it has already passed in.
                            foreach (var item in this.calculateExpressions) {
                                clone1.Add(item.Key, new Tuple<ExpressionValueConverter, object, bool, Dictionary<string, object>>(item.Value.Item1, item.Value.Item2, item.Value.Item3, new Dictionary<string, object>(item.Value.Item4)));
                            }

                            this.calculateExpressions.Clear();
                        }
                    }

                    if (clone != null) {
                        foreach (var item in clone) {
                            item.Value.ParseFormula(item.Value.Formula);

                            string error = item.Value.GetParserError();

                            if (!string.IsNullOrEmpty(error)) {
                                ExpressionEvent eventArg = new ExpressionEvent();

                                eventArg.reference = item.Key;
                                eventArg.converter = item.Value;
                                eventArg.error = error;
                                this.OnParserError(eventArg);
                            } else {
                                ExpressionEvent eventArg = new ExpressionEvent();

                                eventArg.reference = item.Key;
                                eventArg.converter = item.Value;

                                this.OnParsedFormula(eventArg);
                            }
                        }
                    }

                    if (clone2 != null) {
                        foreach (var item in clone2) {
                            // A release also drops any evaluation still queued for that reference,
                            // whether queued after the snapshot or already taken into clone1.
                            lock (threadLockTimers) {
                                if (this.calculateExpressions.ContainsKey(item.Key)) {
                                    this.calculateExpressions.Remove(item.Key);
                                }
                            }

                            if (clone1 != null) {
                                clone1.Remove(item.Key);
                            }

                            item.Value.Dispose();
                        }
                    }

                    // Evaluation runs last in each pass, after parsing and release, so a formula
                    // added in the same batch is parsed before it is used.
                    if (clone1 == null) continue;

                    foreach (var item in clone1) {
                        // A formula that cannot be evaluated (a parse error, a variable with no
                        // value) is reported as an error of its reference; the worker goes on with
                        // the others instead of ending with the exception.
                        try {
                        if (item.Value.Item3) {

                            object value = item.Value.Item1.ConvertBack(item.Value.Item2, null, item.Value.Item4, CultureInfo.InvariantCulture);

                            ExpressionEvent eventArg1 = new ExpressionEvent();

                            eventArg1.reference = item.Key;
                            eventArg1.converter = item.Value.Item1;
                            eventArg1.value = value;
                            eventArg1.convertBack = true;

                            this.OnExpressionEvaluated(eventArg1);

                        } else if (item.Value.Item2 is DataValue) {
                            var d = item.Value.Item2 as DataValue;

                            // The DataValue is changed in place, so the object the caller passed
                            // in holds the converted value when the event fires.
                            d.Value = item.Value.Item1.Convert(d.Value, null, item.Value.Item4, CultureInfo.InvariantCulture);

                            ExpressionEvent eventArg1 = new ExpressionEvent();

                            eventArg1.reference = item.Key;
                            eventArg1.converter = item.Value.Item1;
                            eventArg1.value = d;
                            eventArg1.convertBack = false;

                            this.OnExpressionEvaluated(eventArg1);
                        } else {
                            object value = item.Value.Item1.Convert(item.Value.Item2, null, item.Value.Item4, CultureInfo.InvariantCulture);

                            ExpressionEvent eventArg1 = new ExpressionEvent();

                            eventArg1.reference = item.Key;
                            eventArg1.converter = item.Value.Item1;
                            eventArg1.value = value;
                            eventArg1.convertBack = false;

                            this.OnExpressionEvaluated(eventArg1);
                        }
                        } catch (ExpressionValueConverterException ex) {
                            this.OnParserError(new ExpressionEvent { reference = item.Key, converter = item.Value.Item1, error = ex.Message });
                        }
                    }
                }
            });
        }
        public void Dispose() {
            if (this.disposedValue) {
                return;
            }

            // The flag is set before waking the worker so the loop sees it after WaitOne returns
            // and exits instead of waiting again.
            this.disposedValue = true;

            try {
                if (this.expressionsTask != null) {
                    this.resetEvent.Set();
                    // Waiting for the task ensures the worker is done with resetEvent before it is
                    // disposed below; exceptions from the task are swallowed here.
                    this.expressionsTask.Wait();
                }
            } catch { }

            this.resetEvent.Dispose();

            lock (threadLockTimers) {
                this.expressions.Clear();
                this.calculateExpressions.Clear();
                this.outputExpressions.Clear();
            }
        }
    }
}
