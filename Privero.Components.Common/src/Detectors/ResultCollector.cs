/*
 * Matches inputs of several types that share a timestamp and reports a set once one value of each
 * registered type has arrived. Partial sets wait in a small pool, newest first. Completing a set,
 * or reporting a null result, discards that timestamp and all older ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privero.Components.Common.Detectors
{
    public class ResultCollector
    {
		/// <summary>
		/// Caps the number of pending partial sets. A ninth new timestamp evicts the one inserted
		/// earliest, whatever its timestamp value.
		/// </summary>
		private const int MaxPoolSize = 8;
		
		#region Result
		private class Result
		{
			private Dictionary<Type, object> resultCollection;
			internal long TimeStamp { get; private set; }
			
			internal Result(long timeStamp)
			{
				lock(this)
				{
					resultCollection = new Dictionary<Type, object>();
					TimeStamp = timeStamp;
				}
			}
			
			internal void UpdateResult(object ob, Type type)
			{
				lock(this)
				{
					// Dictionary.Add throws if the same type arrives twice for one timestamp.
					resultCollection.Add(type, ob);
				}
			}
			
			internal bool IsFilled(Type[] typeCollection)
			{
				lock(this)
				{
					// A type missing from typeCollection raises the count, so a set holding one is
					// never filled. With no registered types, no set ever fills.
					if(resultCollection.Count!=typeCollection.Length)
					{
						return false;
					}
					
					foreach(Type type in typeCollection)
					{
						if(!resultCollection.ContainsKey(type))
						{
							return false;
						}
					}
					
					return true;
				}
			}
			
			internal object[] GetResult()
			{
				lock(this)
				{
					// The values come in the dictionary's order, not in typeCollection order.
					object[] result = resultCollection.Values.ToArray();
					return result;
				}
			}
		}
		#endregion
		#region ResultCollector
		
		private Type[] typeCollection;
		private List<Result> resultPool;
		
        public ResultCollector(Type[] typeCollection)
        {			
			this.typeCollection = typeCollection;
			resultPool = new List<Result>();
		}
		
		public bool IsResultAvailable(Object ob, Type type, long timeStamp, out object[] output)
		{
			lock(this)
			{
				bool result = false;
				output = null;
				Result target = resultPool.Find(r => r.TimeStamp==timeStamp);
				if(target==null)
				{
					target = new Result(timeStamp);
					resultPool.Insert(0, target);
					
					if(resultPool.Count > MaxPoolSize)
					{
						resultPool.RemoveAt(resultPool.Count-1);
					}
				}
				target.UpdateResult(ob, type);
				
				if(target.IsFilled(typeCollection))
				{
					result = true;
					output = target.GetResult();
					
					// Drops the completed set together with older partial ones: with 100 and 200
					// pending, completing 200 removes both.
					resultPool.RemoveAll(r => r.TimeStamp<=timeStamp);
				}
				
				return result;
			}
		}
		
		public void ReceiveNullResult(long timeStamp)
		{
			lock(this)
			{
				// Lets a missing input discard its timestamp and every older pending set.
				resultPool.RemoveAll(r => r.TimeStamp<=timeStamp);
			}
		}
        #endregion
    }
}
