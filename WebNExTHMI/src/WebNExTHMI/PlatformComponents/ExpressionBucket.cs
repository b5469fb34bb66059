/*
 * Queues expression work for OPC UA entity references and runs it on a single background task. The
 * work is parsing formulas, releasing converters and evaluating values in either direction.
 * Callers put entries into three dictionaries under a shared lock and signal an AutoResetEvent.
 * The worker wakes, copies and clears all three queues under that lock, then handles parses,
 * releases and evaluations in that order outside it. Results and errors are reported through three
 * events, raised on the worker thread with a null sender.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Opc.Ua;
using OPCUAViewModel;
using Utilities.Converters;

namespace WebNExTHMI.PlatformComponents {
    public class ExpressionBucket : IDisposable {

        /// <summary>
        /// Pending evaluations keyed by reference, each holding the converter, the input value, the
        /// convert-back flag and the dynamic-variable map. A reference holds only one entry, so a
        /// newer request replaces an older one that has not been taken yet.
        /// </summary>
        private Dictionary<OPCUAEntityReference, Tuple<ExpressionValueConverter, object, bool, Dictionary<string, object>>> calculateExpressions = new Dictionary<OPCUAEntityReference, Tuple<ExpressionValueConverter, object, bool, Dictionary<string, object>>>();
        /// <summary>
        /// Converters waiting to be parsed; a second add for a reference already waiting is
        /// ignored, keeping the first converter.
        /// </summary>
        private Dictionary<OPCUAEntityReference, ExpressionValueConverter> expressions = new Dictionary<OPCUAEntityReference, ExpressionValueConverter>();
        /// <summary>
        /// Converters waiting to be disposed by the worker.
        /// </summary>
        private Dictionary<OPCUAEntityReference, ExpressionValueConverter> releasedExpressions = new Dictionary<OPCUAEntityReference, ExpressionValueConverter>();
        /// <summary>
        /// Guarded by queueLock and never reset, so at most one worker is started for the life of
        /// the bucket.
        /// </summary>
        private bool taskStarted = false;
        /// <summary>
        /// The worker reads this without the lock and only after each wake-up, which is why Dispose
        /// must also signal the event.
        /// </summary>
        private bool disposedValue = false;
        private object queueLock = new Object();
        /// <summary>
        /// Auto-reset: several Set calls made before the worker waits collapse into one wake-up,
        /// which is enough because each pass drains every queue.
        /// </summary>
        private AutoResetEvent resetEvent = new AutoResetEvent(false);
        private Task expressionsTask;

        public event EventHandler<ExpressionEvent> ParserErrorEvent;
        private void OnParserError(ExpressionEvent e) =>  ParserErrorEvent?.Invoke(null, e);
        public event EventHandler<ExpressionEvent> ParsedFormula;
        private void OnParsedFormula(ExpressionEvent e) => ParsedFormula?.Invoke(null, e);
        public event EventHandler<ExpressionEvent> ExpressionEvaluated;
        private void OnExpressionEvaluated(ExpressionEvent e) => ExpressionEvaluated?.Invoke(null, e);

        public ExpressionBucket() {
            this.RunTask();
        }

        /// <summary>
        /// Calling RunTask here is harmless, because the guard makes any repeat call return at
        /// once.
        /// </summary>
        public void AddExpression(OPCUAEntityReference reference, ExpressionValueConverter converter) {
            this.RunTask();

            lock (queueLock) {
                if (this.expressions.ContainsKey(reference) == false) {
                    this.expressions.Add(reference, converter);
                    this.resetEvent.Set();
                }
            }
        }
        /// <summary>
        /// The converter is not disposed here but by the worker. If a parse for the same reference
        /// is in the same batch, the parse runs before the release.
        /// </summary>
        public void RemoveExpression(OPCUAEntityReference reference, ExpressionValueConverter converter) {
            lock (queueLock) {
                if(this.releasedExpressions.ContainsKey(reference) == false) {
                    this.releasedExpressions.Add(reference, converter);
                    this.resetEvent.Set();
                }
            }
        }

        /// <summary>
        /// Replaces any queued request for the reference. For example, calls with values 1, 2 and 3
        /// for reference A before the worker wakes lead to a single evaluation of 3. The map is
        /// copied only when the worker takes the batch, so changes the caller makes before that
        /// point are still seen.
        /// </summary>
        public void CalculateExpression(OPCUAEntityReference reference, ExpressionValueConverter converter, object value, Dictionary<string, object> mapDynamics, bool convertBack = false) {
            lock (queueLock) {
                if (this.calculateExpressions.ContainsKey(reference)) {
                    this.calculateExpressions.Remove(reference);
                }

                this.calculateExpressions.Add(reference, new Tuple<ExpressionValueConverter, object, bool, Dictionary<string, object>>(converter, value, convertBack, mapDynamics));
                this.resetEvent.Set();
            }
        }
        /// <summary>
        /// The flag is checked and set under the lock so that concurrent callers start at most one
        /// task. Task.Run itself is called outside the lock.
        /// </summary>
        private void RunTask() {
            lock (queueLock) {
                if (this.taskStarted) {
                    return;
                }

                this.taskStarted = true;
            }

            this.expressionsTask = Task.Run(() => {
                // Makes culture-sensitive parsing and formatting on the worker thread use the
                // invariant culture, matching the culture passed to Convert and ConvertBack.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

                while (this.disposedValue == false) {
                    // When Dispose wakes the worker, it still makes one full pass over whatever is
                    // queued before the loop condition ends it.
                    this.resetEvent.WaitOne();

                    Dictionary<OPCUAEntityReference, ExpressionValueConverter> parseBatch = null;
                    Dictionary<OPCUAEntityReference, ExpressionValueConverter> releaseBatch = null;
                    Dictionary<OPCUAEntityReference, Tuple<ExpressionValueConverter, object, bool, Dictionary<string, object>>> evaluateBatch = null;

                    lock (queueLock) {
                        if (this.expressions.Count > 0) {
                            // The queues are copied and cleared so that the slow work runs outside
                            // the lock, and callers can keep queuing during it.
                            parseBatch = new Dictionary<OPCUAEntityReference, ExpressionValueConverter>(this.expressions);
                            this.expressions.Clear();
                        }

                        if (this.releasedExpressions.Count > 0) {
                            releaseBatch = new Dictionary<OPCUAEntityReference, ExpressionValueConverter>(this.releasedExpressions);
                            this.releasedExpressions.Clear();
                        }

                        if (this.calculateExpressions.Count > 0) {
                            evaluateBatch = new Dictionary<OPCUAEntityReference, Tuple<ExpressionValueConverter, object, bool, Dictionary<string, object>>>();

                            foreach (var item in this.calculateExpressions) {
                                // The map gets a new dictionary of its own, but the input value
                                // and converter are the same objects the caller passed.
                                evaluateBatch.Add(item.Key, new Tuple<ExpressionValueConverter, object, bool, Dictionary<string, object>>(item.Value.Item1, item.Value.Item2, item.Value.Item3, new Dictionary<string, object>(item.Value.Item4)));
                            }

                            this.calculateExpressions.Clear();
                        }
                    }

                    if (parseBatch != null) {
                        foreach (var item in parseBatch) {
                            // Parse failures come back through GetParserError instead of an
                            // exception: a non-empty text raises ParserErrorEvent, otherwise
                            // ParsedFormula is raised.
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

                    if (releaseBatch != null) {
                        foreach (var item in releaseBatch) {
                            // A release also drops any evaluation still queued for that reference,
                            // whether queued after the snapshot or already taken into evaluateBatch.
                            lock (queueLock) {
                                if (this.calculateExpressions.ContainsKey(item.Key)) {
                                    this.calculateExpressions.Remove(item.Key);
                                }
                            }

                            if (evaluateBatch != null) {
                                evaluateBatch.Remove(item.Key);
                            }

                            // Disposal happens only after the reference's pending evaluations are
                            // dropped, so none runs against a disposed converter.
                            item.Value.Dispose();
                        }
                    }

                    // With nothing to evaluate, the worker goes back to waiting.
                    if (evaluateBatch == null) continue;

                    foreach (var item in evaluateBatch) {
                        // A formula that cannot be evaluated (a parse error, a variable with no
                        // value) is reported as an error of its reference; the worker goes on with
                        // the others instead of ending with the exception.
                        try {
                        // Item3 set means the value is turned back into its source form with
                        // ConvertBack, and the event is marked convertBack.
                        if (item.Value.Item3) {

                            object value = item.Value.Item1.ConvertBack(item.Value.Item2, null, item.Value.Item4, CultureInfo.InvariantCulture);

                            ExpressionEvent eventArg1 = new ExpressionEvent();

                            eventArg1.reference = item.Key;
                            eventArg1.converter = item.Value.Item1;
                            eventArg1.value = value;
                            eventArg1.convertBack = true;

                            this.OnExpressionEvaluated(eventArg1);

                        } else if (item.Value.Item2 is DataValue) {
                            // The converted result is written into the caller's own DataValue,
                            // which is then sent as the event value. This keeps its status and
                            // timestamps together with the new value.
                            var dataValue = item.Value.Item2 as DataValue;

                            dataValue.Value = item.Value.Item1.Convert(dataValue.Value, null, item.Value.Item4, CultureInfo.InvariantCulture);

                            ExpressionEvent eventArg1 = new ExpressionEvent();

                            eventArg1.reference = item.Key;
                            eventArg1.converter = item.Value.Item1;
                            eventArg1.value = dataValue;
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
                            // Only ExpressionValueConverterException is caught here. Any other
                            // exception leaves the loop and ends the worker task.
                            this.OnParserError(new ExpressionEvent { reference = item.Key, converter = item.Value.Item1, error = ex.Message });
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Sets the flag, wakes the worker and waits for its last pass, then disposes the event and
        /// clears the queues. Entries queued after that last pass are dropped without being parsed,
        /// evaluated or disposed.
        /// </summary>
        public void Dispose() {
            if (this.disposedValue) {
                return;
            }

            this.disposedValue = true;

            try {
                if (this.expressionsTask != null) {
                    this.resetEvent.Set();
                    // This must not be called from an event handler, because handlers run on the
                    // worker itself. Any exception that ended the task is swallowed by the empty
                    // catch.
                    this.expressionsTask.Wait();
                }
            } catch { }

            this.resetEvent.Dispose();

            lock (queueLock) {
                this.expressions.Clear();
                this.calculateExpressions.Clear();
                this.releasedExpressions.Clear();
            }
        }
    }
}
