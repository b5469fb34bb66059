/*
 * Caches uploaded binary data as temporary files named from type, property and content hash, and
 * falls back to the database when no file exists. Its accessor compiler, registered once per
 * process for this class, turns any byte[] or Image member into a versioned download URL. So
 * queries return links to StreamingController instead of raw bytes, and the hash in the link
 * changes whenever the content changes.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Spa.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExtreme.AspNet.Data.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Streams {
	public class TempFileStreamStorageService : IStreamStorageService {
		private XafApplication application;
		private static readonly object lockObject = new object();
		/// <summary>
		/// Separate from the flag in DatabaseStreamStorageService, so each service class registers
		/// its own compiler once.
		/// </summary>
		private static bool isCompilerRegistered = false;
		public TempFileStreamStorageService(IXafApplicationProvider xafApplicationProvider) {
			this.application = xafApplicationProvider.Application;
			if(!isCompilerRegistered) {
				lock(lockObject) {
					if(!isCompilerRegistered) {
						CustomAccessorCompilers.Register((target, accessorText) => {
							Type type = target.Type;
							ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(type);
							if(typeInfo == null) {
								return null;
							}
							IMemberInfo targetMemberInfo = typeInfo.FindMember(accessorText);
							// Types without a key member get no URL, since the object id is part
							// of the link.
							if(targetMemberInfo != null && typeInfo.KeyMember != null) {
								if(typeof(Byte[]).IsAssignableFrom(targetMemberInfo.MemberType) ||
									typeof(Image).IsAssignableFrom(targetMemberInfo.MemberType)) {
									// Builds a call to string.Format at query time. For example,
									// type MyApp.Employee, key 5, member Photo and hash h give
									// "api/streams/MyApp.Employee/5/Photo?v=h".
									return Expression.Call(typeof(string).GetMethod("Format", new Type[] { typeof(string), typeof(object[]) }),
										Expression.Constant("api/streams/{0}/{1}/{2}?v={3}"),
										Expression.NewArrayInit(typeof(object),
											Expression.Constant(typeInfo.FullName),
											Expression.Call(Expression.Constant(typeInfo.KeyMember), typeInfo.KeyMember.GetType().GetMethod("GetValue"), target),
											Expression.Constant(accessorText),
											StreamHelper.GetStreamHashExpression(target, targetMemberInfo)));
								}
							}
							return null;
						});
						isCompilerRegistered = true;
					}
				}
			}
		}
		/// <summary>
		/// Returns null when the type or member is unknown, or when the combined path resolves
		/// outside the temp folder. For example, Employee, Photo and hash h map to
		/// "Employee_Photo_h.tmp" in the temp folder.
		/// </summary>
		private string GetFilePath(string objectType, string property, string streamHash) {
			var typeInfo = application.TypesInfo.FindTypeInfo(objectType);
			if(typeInfo != null && typeInfo.FindMember(property) != null) {
				var fileName = string.Format("{0}_{1}_{2}", objectType, property, streamHash);
				var tempFolderPath = GetTempFolderPath();
				var filePath = Path.Combine(tempFolderPath, string.Format("{0}.tmp", fileName));
				if(IsInsideFolder(filePath, tempFolderPath)) {
					return filePath;
				}
			}
			return null;
		}
		private static bool IsInsideFolder(string filePath, string folderPath) {
			// An empty folder path means the current directory.
			string fullFolderPath = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
			// A trailing separator is added before the prefix test, so a sibling folder such as
			// "Temp2" does not pass as inside "Temp". The comparison ignores case.
			if(!fullFolderPath.EndsWith(Path.DirectorySeparatorChar.ToString())) {
				fullFolderPath += Path.DirectorySeparatorChar;
			}
			return Path.GetFullPath(filePath).StartsWith(fullFolderPath, StringComparison.OrdinalIgnoreCase);
		}
		/// <summary>
		/// Override point for the cache location; by default it is the system temp path.
		/// </summary>
		protected virtual string GetTempFolderPath() {
			return Path.GetTempPath();
		}
		public Stream ReadStream(string objectType, string objectId, string property, string streamHash, out StreamMetadata metadata) {
			metadata = null;
			var filePath = GetFilePath(objectType, property, streamHash);
			// The empty-content hash never reaches the file or the database, and the caller gets
			// null.
			if(streamHash == StreamHelper.EmptyHash) {
				return null;
			}
			if(!string.IsNullOrEmpty(filePath) && File.Exists(filePath)) {
				Stream stream = new FileStream(filePath, FileMode.Open);
				// Both MIME detection and hashing read from the stream, so its position is reset
				// before it is returned. FileName is left unset for cached files.
				metadata = new StreamMetadata {
					ContentType = StreamHelper.GetMimeType(stream),
					Hash = StreamHelper.GetStreamHash(stream)
				};
				stream.Position = 0;
				return stream;
			}
			// With no cached file, or no valid path, the data is read from the object's property
			// in the database.
			return StreamHelper.ReadStreamFromDatabase(application, objectType, objectId, property, out metadata);
		}
		public string WriteStream(string objectType, string objectId, string property, Stream stream) {
			var streamHash = StreamHelper.GetStreamHash(stream);
			//EF (also this service) changes position here, so we set it after calculation
			stream.Position = 0;
			// An empty upload writes no file but still gets a URL built from its hash.
			if(stream.Length > 0) {
				var filePath = GetFilePath(objectType, property, streamHash);
				if(!string.IsNullOrEmpty(filePath)) {
					// FileMode.Create overwrites an existing file. Identical content maps to the
					// same name, so rewriting it changes nothing.
					using(FileStream file = new FileStream(filePath, FileMode.Create)) {
						stream.CopyTo(file);
						file.Close();
					}
				}
			}
			return StreamHelper.BuildStreamUrl(objectType, objectId, property, streamHash);
		}
		/// <summary>
		/// File.Exists returns false for a null path, so an unknown type or member makes this a
		/// no-op.
		/// </summary>
		public void DeleteStream(string objectType, string property, string streamHash) {
			var filePath = GetFilePath(objectType, property, streamHash);
			if(File.Exists(filePath)) {
				File.Delete(filePath);
			}
		}
		/// <summary>
		/// Callers select the property itself, which the registered compiler turns into the URL.
		/// </summary>
		public string[] GetAdditionalPropertiesToSelect(string propertyName) {
			return new string[] { propertyName };
		}
	}
}
