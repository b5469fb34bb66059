/*
 * Holds the outcome of a command as a plain mutable container: a success flag, the OPC UA Variant
 * values it returned, and any exception raised, each stored and read back unchanged.
 */
namespace UFRecipeSettings.Helpers
{
    using Opc.Ua;
    using System;

    public class ExecutionResult
    {
        /// <summary>
        /// Defaults to false, so a new instance reads as failed until ResultState is set.
        /// </summary>
        private bool _resultState;
        /// <summary>
        /// Stays null until assigned; the setter keeps the caller's array reference as it is.
        /// </summary>
        private Variant[] _outputValues;
        private Exception _exceptionInfo;

        /// <summary>
        /// 指示命令的执行结果
        /// True-成功，False-失败
        /// </summary>
        public bool ResultState
        {
            get
            {
                return this._resultState;
            }
            set
            {
                this._resultState = value;
            }
        }

        /// <summary>
        /// 命令执行结果中返回的数据
        /// </summary>
        public Variant[] OutputValues
        {
            get
            {
                return this._outputValues;
            }
            set
            {
                this._outputValues = value;
            }
        }

        /// <summary>
        /// 如果命令执行有异常，记录异常信息
        /// </summary>
        public Exception ExceptionInfo
        {
            get
            {
                return this._exceptionInfo;
            }
            set
            {
                this._exceptionInfo = value;
            }
        }
    }
}
