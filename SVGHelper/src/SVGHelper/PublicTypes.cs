/*
 * Declares data contracts from System.Runtime.Serialization for screen SVG data: a foreign-object
 * payload with parameters and brushes, a map entry that ties an SVG reference id to a screen
 * entity, and a binding record with a tag, expressions and an engineering-unit range. The map
 * entry and the binding record each have a list type. Each class is a field bag exposed through
 * [DataMember] properties with no logic. Serialized element names therefore come from the contract
 * attributes and property names, not the class names. SVGHelperList is the type that
 * DocSVGHelper.ImportSVGTagUsed reads back from a file.
 */
namespace SVGHelper
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Serialized under the contract name foreignobject rather than jsonobject: renaming the class
	/// leaves the XML unchanged, but changing Name stops existing data from matching.
	/// </summary>
	[DataContract(Name = "foreignobject", Namespace = "http://zalsabex.com")]
	public class jsonobject
	{
		private string svgItemIdField;

		/// <summary>
		/// Typed as object, so the serializer can only handle the runtime value if its type is
		/// known to the serializer.
		/// </summary>
		private object svgItemField;

		private System.Collections.Generic.Dictionary<string, object> parametersField;

		private System.Collections.Generic.Dictionary<string, string> brushesField;

		private System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>> urlbrushesField;

		[DataMember]
		public string SVGItemId
		{
			get 
			{
				return this.svgItemIdField;
			}
			set 
			{
				this.svgItemIdField = value;
			}
		}

		[DataMember]
		public object SVGItem
		{
			get 
			{
				return this.svgItemField;
			}
			set 
			{
				this.svgItemField = value;
			}
		}

		/// <summary>
		/// With no Name on DataMember, the property name is the member name, so these lowercase
		/// names are what appear in serialized output.
		/// </summary>
		[DataMember]
		public System.Collections.Generic.Dictionary<string, object> parameters
		{
			get 
			{
				return this.parametersField;
			}
			set 
			{
				this.parametersField = value;
			}
		}

		[DataMember]
		public System.Collections.Generic.Dictionary<string, string> brushes
		{
			get 
			{
				return this.brushesField;
			}
			set 
			{
				this.brushesField = value;
			}
		}

		[DataMember]
		public System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, object>> urlbrushes
		{
			get 
			{
				return this.urlbrushesField;
			}
			set 
			{
				this.urlbrushesField = value;
			}
		}
	}

	[DataContract(Name = "OPCUAEntityReferenceMap", Namespace = "http://zalsabex.com")]
	public class OPCUAEntityReferenceMap
	{
		/// <summary>
		/// Nullable here, unlike the int SVGReferenceId of SVGHelper, so a map entry can exist
		/// without an SVG reference id.
		/// </summary>
		private System.Nullable<int> svgReferenceIdField;

		private string screenEntityNameField;

		private ReferenceType kindField;

		private string refNameField;

		[DataMember]
		public System.Nullable<int> SVGReferenceId
		{
			get 
			{
				return this.svgReferenceIdField;
			}
			set 
			{
				this.svgReferenceIdField = value;
			}
		}

		[DataMember]
		public string ScreenEntityName
		{
			get 
			{
				return this.screenEntityNameField;
			}
			set 
			{
				this.screenEntityNameField = value;
			}
		}

		[DataMember]
		public ReferenceType Kind
		{
			get 
			{
				return this.kindField;
			}
			set 
			{
				this.kindField = value;
			}
		}

		[DataMember]
		public string RefName
		{
			get 
			{
				return this.refNameField;
			}
			set 
			{
				this.refNameField = value;
			}
		}
	}

	/// <summary>
	/// ItemName sets the element name of each entry; the list adds no behaviour beyond
	/// List&lt;T&gt;.
	/// </summary>
	[CollectionDataContract(Name = "OPCUAEntityReferenceMapList", ItemName = "OPCUAEntityReferenceMap", Namespace = "http://zalsabex.com")]
	public class OPCUAEntityReferenceMapList : System.Collections.Generic.List<OPCUAEntityReferenceMap>
	{
		/// <summary>
		/// Copies the given entries into a new list; a null argument makes the List&lt;T&gt;
		/// constructor throw ArgumentNullException.
		/// </summary>
		public OPCUAEntityReferenceMapList(System.Collections.Generic.List<OPCUAEntityReferenceMap> collection) : 
				base(collection)
		{
		}

		public OPCUAEntityReferenceMapList()
		{
		}
	}

	/// <summary>
	/// The class has the same name as its namespace, so code outside the namespace may need to
	/// write SVGHelper.SVGHelper to reach it.
	/// </summary>
	[DataContract(Name = "SVGHelper", Namespace = "http://zalsabex.com")]
	public class SVGHelper
	{
		private int svgReferenceIdField;

		private OPCUAViewModel.OPCUAEntityReference tagField;

		private string expressionField;

		private string reverseExpressionField;

		private string eUnitField;

		/// <summary>
		/// EUMin and EUMax are nullable, so either bound can be absent instead of defaulting to
		/// zero.
		/// </summary>
		private System.Nullable<double> eUMinField;

		private System.Nullable<double> eUMaxField;

		[DataMember]
		public int SVGReferenceId
		{
			get 
			{
				return this.svgReferenceIdField;
			}
			set 
			{
				this.svgReferenceIdField = value;
			}
		}

		[DataMember]
		public OPCUAViewModel.OPCUAEntityReference Tag
		{
			get 
			{
				return this.tagField;
			}
			set 
			{
				this.tagField = value;
			}
		}

		[DataMember]
		public string Expression
		{
			get 
			{
				return this.expressionField;
			}
			set 
			{
				this.expressionField = value;
			}
		}

		[DataMember]
		public string ReverseExpression
		{
			get 
			{
				return this.reverseExpressionField;
			}
			set 
			{
				this.reverseExpressionField = value;
			}
		}

		[DataMember]
		public string EUnit
		{
			get 
			{
				return this.eUnitField;
			}
			set 
			{
				this.eUnitField = value;
			}
		}

		[DataMember]
		public System.Nullable<double> EUMin
		{
			get 
			{
				return this.eUMinField;
			}
			set 
			{
				this.eUMinField = value;
			}
		}

		[DataMember]
		public System.Nullable<double> EUMax
		{
			get 
			{
				return this.eUMaxField;
			}
			set 
			{
				this.eUMaxField = value;
			}
		}
	}

	/// <summary>
	/// Root type that ImportSVGTagUsed reads; an empty instance is also what it returns for a null
	/// document.
	/// </summary>
	[CollectionDataContract(Name = "SVGHelperList", ItemName = "SVGHelper", Namespace = "http://zalsabex.com")]
	public class SVGHelperList : System.Collections.Generic.List<SVGHelper>
	{
		/// <summary>
		/// Copies the entries of the passed list; null throws ArgumentNullException, as in the map
		/// list.
		/// </summary>
		public SVGHelperList(System.Collections.Generic.List<SVGHelper> collection) : 
				base(collection)
		{
		}

		public SVGHelperList()
		{
		}
	}
}
