using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Remote
{
	public sealed partial class ServiceClient
	{
		private static bool EvaluateAndNotify(bool notify = true)
		{
			bool result = false;
			string value = null;
			if (InstanceHolder80.Invoke(InstanceHolder80.Shared80D))
			{
				result = true;
			}
			else
			{
				value = CartPool.Invoke(CartPool.Slot13);
				if (InstanceHolder44.Invoke(InstanceHolder44.Shared44A) != 0u)
				{
					if (AddressSlot.Invoke(value, AddressSlot.Slot01))
					{
						result = true;
						if (licenseState == LicenseState.None)
						{
							licenseState = LicenseState.Checked;
							return SyncSlot.Invoke(notify, SyncSlot.Secondary);
						}
					}
					else if (InstanceHolder35.Invoke(InstanceHolder35.Shared35B)[0] == 1u && AddressSlot.Invoke(InstanceHolder43.Invoke(CartPool.Invoke(CartPool.Slot06), value, InstanceHolder43.Shared43C), AddressSlot.Slot01))
					{
						result = true;
						if (licenseState == LicenseState.None)
						{
							licenseState = LicenseState.Checked;
							return SyncSlot.Invoke(notify, SyncSlot.Secondary);
						}
					}
				}
				else if (AddressSlot.Invoke(value, AddressSlot.Slot01))
				{
					result = true;
					if (licenseState == LicenseState.Checked)
					{
						licenseState = LicenseState.Verified;
						return SyncSlot.Invoke(notify, SyncSlot.Secondary);
					}
				}
				else
				{
					PathFilter filter = new PathFilter();
					string primary = InstanceHolder43.Invoke(CartPool.Invoke(CartPool.Slot06), value, InstanceHolder43.Shared43C);
					filter.pattern = InstanceHolder43.Invoke(CartPool.Invoke(CartPool.Slot03), value, InstanceHolder43.Shared43C);
					if (AddressSlot.Invoke(primary, AddressSlot.Slot01))
					{
						result = true;
						if (licenseState == LicenseState.Checked)
						{
							licenseState = LicenseState.Verified;
							return SyncSlot.Invoke(notify, SyncSlot.Secondary);
						}
					}
					else if (((IEnumerable<string>)ReceiptSlot.Invoke(ReceiptSlot.Instance)).Where(filter.Matches).FirstOrDefault() != null)
					{
						InstanceHolder39.Invoke(true, InstanceHolder39.Shared39H);
						result = true;
					}
					else if (AddressSlot.Invoke(primary, AddressSlot.Slot01) || AddressSlot.Invoke(primary, AddressSlot.Slot04) || licenseState == LicenseState.Verified)
					{
						string expiry = InstanceHolder43.Invoke(CartPool.Invoke(CartPool.Slot07), value, InstanceHolder43.Shared43C);
						if (AddressSlot.Invoke(expiry, AddressSlot.Slot01))
						{
							result = true;
							if (licenseState == LicenseState.Checked)
							{
								licenseState = LicenseState.Verified;
								return SyncSlot.Invoke(notify, SyncSlot.Secondary);
							}
						}
						else if (!MarginSlot.Invoke(expiry, Uk2B2gCAOB, MarginSlot.Bottom))
						{
							try
							{
								DateTime date = InstanceHolder17.Invoke(expiry, InstanceHolder42.Invoke(InstanceHolder42.Shared42), InstanceHolder17.Shared17);
								if (LengthSlot.Invoke(date, InstanceHolder72.Invoke(InstanceHolder72.Shared72B), LengthSlot.Instance) < 0 || InstanceHolder50.Invoke(InstanceHolder27.Invoke(date, InstanceHolder72.Invoke(InstanceHolder72.Shared72B), InstanceHolder27.Shared27), SpanSlot.Invoke(maxAttempts, SpanSlot.Instance), InstanceHolder50.Shared50))
								{
									result = true;
									if (licenseState == LicenseState.Checked)
									{
										licenseState = LicenseState.Verified;
										return SyncSlot.Invoke(notify, SyncSlot.Secondary);
									}
								}
							}
							catch
							{
								result = true;
								if (licenseState == LicenseState.Checked)
								{
									licenseState = LicenseState.Verified;
									return SyncSlot.Invoke(notify, SyncSlot.Secondary);
								}
							}
						}
					}
					else
					{
						result = true;
						if (licenseState == LicenseState.Checked)
						{
							licenseState = LicenseState.Verified;
							return SyncSlot.Invoke(notify, SyncSlot.Secondary);
						}
					}
				}
			}
			bool changed = cachedLicenseValid != result;
			bool flagged = SchedulerSlot.Invoke(value, CartPool.Invoke(CartPool.Slot04), SchedulerSlot.Primary);
			if (cachedLicenseValid != result)
			{
				cachedLicenseValid = result;
			}
			if (changed | flagged)
			{
				lock (syncRoot)
				{
					InstanceHolder06.Invoke(value, InstanceHolder06.Shared06F);
					SaveCache(cache);
					NetworkPool.Invoke(NetworkPool.Slot08);
				}
			}
			CookieSlot.Invoke(stopEvent, CookieSlot.Instance);
			if (notify)
			{
				double elapsedValue;
				if (result)
				{
					TimeSpan elapsed = InstanceHolder27.Invoke(lastCheckTime, endedAt, InstanceHolder27.Shared27);
					elapsedValue = LimitSlot.Invoke(ref elapsed, LimitSlot.Instance);
				}
				else
				{
					elapsedValue = 0d;
				}
				AnchorSlot.Invoke(new NORDEVIAEventArgs(result, elapsedValue, changed), AnchorSlot.Instance);
			}
			return result;
		}

		private static void ImportRecords()
		{
			try
			{
				if (AddressSlot.Invoke(CartPool.Invoke(CartPool.Slot04), AddressSlot.Slot01))
				{
					return;
				}
				IEnumerable<object> records = InstanceHolder66.Invoke(CartPool.Invoke(CartPool.Slot04), BufferPool.Invoke(BufferPool.Slot16), true, false, InstanceHolder66.Shared66);
				if (records.Count() != 0)
				{
					List<object> list = records.ToList();
					list.ForEach(delegate(object element)
					{
						List<KeyValuePair<string, object>> entries = (element as IDictionary<string, object>).ToList();
						entries.ForEach(delegate(KeyValuePair<string, object> entry)
						{
							string key = SessionSlot.Invoke(TaskSlot.Invoke(9406, TaskSlot.Primary), entry.Key, SessionSlot.Instance);
							key = ShardSlot.Invoke(key, null, ShardSlot.Secondary);
							if (!cache.ContainsKey(key))
							{
								cache[key] = SessionSlot.Invoke(TaskSlot.Invoke(1412, TaskSlot.Primary), entry.Value, SessionSlot.Instance);
							}
						});
					});
				}
			}
			catch
			{
			}
		}

		private static string ReadValue(object input, string location = null)
		{
			ReportBuffer reportBuffer = new ReportBuffer();
			reportBuffer.content = null;
			try
			{
				if (AddressSlot.Invoke(location, AddressSlot.Slot01))
				{
					lock (syncRoot)
					{
						location = CartPool.Invoke(CartPool.Slot04);
					}
				}
				if (!AddressSlot.Invoke(location, AddressSlot.Slot01))
				{
					reportBuffer.lines = InstanceHolder66.Invoke(location, BufferPool.Invoke(BufferPool.Slot16), true, false, InstanceHolder66.Shared66);
					if (reportBuffer.lines.Count() != 0)
					{
						IEnumerable<object> enumerable = InstanceHolder66.Invoke(ShardSlot.Invoke((string)input, null, ShardSlot.Primary), BufferPool.Invoke(BufferPool.Slot16), true, false, InstanceHolder66.Shared66);
						if (enumerable.Count() != 0)
						{
							enumerable.ToList().ForEach(reportBuffer.Append);
						}
					}
				}
			}
			catch
			{
			}
			return reportBuffer.content;
		}
	}
}
