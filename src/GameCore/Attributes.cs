using UnityEngine;

namespace GameCore
{
	/// <summary>
	/// Names a field holding the list of choices to show for the marked field in the inspector.
	/// </summary>
	public class PopupAttribute : PropertyAttribute
	{
		public string itemListFieldName;

		public PopupAttribute(string itemListFieldName)
		{
			this.itemListFieldName = itemListFieldName;
		}
	}
}

namespace GameCore
{
	/// <summary>
	/// Names another property and the category value for which the marked field is shown.
	/// </summary>
	public class ShowInCategoryAttribute : PropertyAttribute
	{
		public string categoryPropertyName;
		public string category;

		public ShowInCategoryAttribute(string categoryPropertyName, string category)
		{
			this.categoryPropertyName = categoryPropertyName;
			this.category = category;
		}
	}
}

namespace GameCore
{
	/// <summary>
	/// The upper bound is read from the named property rather than fixed, with an integer lower
	/// bound.
	/// </summary>
	public class DynRangeAttribute : PropertyAttribute
	{
		public int minValue;
		public string maxValuePropertyName;

		public DynRangeAttribute(int minValue, string maxValuePropertyName)
		{
			this.minValue = minValue;
			this.maxValuePropertyName = maxValuePropertyName;
		}
	}
}

namespace GameCore
{
	/// <summary>
	/// Marks a property to be shown in the inspector, which lists fields only by default.
	/// </summary>
	public class Property : System.Attribute
	{
	}
}

namespace GameCore
{
	/// <summary>
	/// Shows the marked member in the inspector without letting it be edited.
	/// </summary>
	public class InspectorReadOnlyAttribute : System.Attribute
	{
	}
}
