/*
 * Stores uploaded binary data directly in the object's persistent property and reads it back from
 * the database. On first construction in a process, it registers one accessor compiler for
 * data-query expressions. That compiler turns a member name ending with "_imageHash" into an
 * expression computing the hash of the named property. GetAdditionalPropertiesToSelect asks
 * callers to select that hash accessor next to the property.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Spa.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExtreme.AspNet.Data.Helpers;
using System;
using System.IO;
using System.Linq.Expressions;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Streams {
	public class DatabaseStreamStorageService : IStreamStorageService {
		public const string ImageHashPropertySuffix = "_imageHash";
		private XafApplication application;
		/// <summary>
		/// Static state shared by every instance, so the compiler is registered at most once per
		/// process for this class. The check is repeated inside the lock so two concurrent
		/// constructors cannot both register it.
		/// </summary>
		private static readonly object lockObject = new object();
		private static bool isCompilerRegistered = false;
		public DatabaseStreamStorageService(IXafApplicationProvider xafApplicationProvider) {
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
							if(accessorText.Contains(ImageHashPropertySuffix)) {
								// Every occurrence of the suffix is removed. For example,
								// "Photo_imageHash" resolves to member "Photo", and an unknown
								// member yields null so other compilers can handle the text.
								string propertyName = accessorText.Replace(ImageHashPropertySuffix, "");
								IMemberInfo targetMemberInfo = typeInfo.FindMember(propertyName);
								if(targetMemberInfo == null) {
									return null;
								}
								return StreamHelper.GetStreamHashExpression(target, targetMemberInfo);
							}
							// Accessors without the suffix are left to other compilers.
							return null;
						});
						isCompilerRegistered = true;
					}
				}
			}
		}
		public void DeleteStream(string objectType, string property, string streamHash) {
		}
		public string[] GetAdditionalPropertiesToSelect(string propertyName) {
			return new string[] { propertyName + ImageHashPropertySuffix };
		}
		/// <summary>
		/// The hash argument is not used; data always comes from the database via StreamHelper.
		/// </summary>
		public Stream ReadStream(string objectType, string objectId, string property, string streamHash, out StreamMetadata metadata) {
			return StreamHelper.ReadStreamFromDatabase(application, objectType, objectId, property, out metadata);
		}
		public string WriteStream(string objectType, string objectId, string property, Stream stream) {
			// Each failed lookup throws InvalidOperationException, which StreamingController maps
			// to 404.
			var typeInfo = application.TypesInfo.FindTypeInfo(objectType);
			if(typeInfo == null) {
				throw new InvalidOperationException($"The '{objectType}' type is not found");
			}
			var memberInfo = typeInfo.FindMember(property);
			if(memberInfo == null) {
				throw new InvalidOperationException($"The '{property}' member is not found in the '{objectType}' type");
			}
			using(var objectSpace = application.CreateObjectSpace(typeInfo.Type)) {
				// The id string is converted to the key member's type before the lookup, for
				// example "5" to an int key.
				var key = JsonSerializationHelper.ConvertTo(objectId, typeInfo.KeyMember.MemberType);
				var obj = objectSpace.GetObjectByKey(typeInfo.Type, key);
				if(obj == null) {
					throw new InvalidOperationException($"The object with '{key}' key is not found");
				}
				// Needs a stream with a known Length. The loop repeats because Read may return
				// fewer bytes than asked; it stops when the buffer is full or the stream ends
				// early.
				Byte[] data = new Byte[stream.Length];
				int offset = 0;
				int bytesRead;
				while(offset < data.Length && (bytesRead = stream.Read(data, offset, data.Length - offset)) > 0) {
					offset += bytesRead;
				}
				object value = data;
				// A byte[] member takes the raw bytes. Other members are converted only when they
				// declare a ValueConverterAttribute, with empty data stored as null; without a
				// converter, the byte array is assigned as is.
				if(memberInfo.MemberType != typeof(Byte[])) {
					var converterAttribute = memberInfo.FindAttribute<ValueConverterAttribute>();
					if(converterAttribute != null) {
						if(data.Length != 0) {
							value = converterAttribute.Converter.ConvertFromStorageType(data);
						}
						else {
							value = null;
						}
					}
				}
				memberInfo.SetValue(obj, value);
				// Changes are committed within the object space created for this single write, and
				// the object space is disposed afterwards.
				objectSpace.CommitChanges();
			}
			return "";
		}
	}
}
