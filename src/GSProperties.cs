/*
 * Typed reads of static property rows: each converts the row's value with System.Convert and falls
 * back to 0, 0f or null when the lookup yields no row or the value is null.
 */
using System;

[System.Serializable]
public class GSProperties : GSStaticData <GSProperties >
{
	public Object value;

	public static float ByIdAsFloat(string id)
	{
		GSProperties prop = GSStaticData<GSProperties>.ByID(id);
		if (prop != null)
		{
			object obj = prop.value;
			if (obj != null)
			{
				return Convert.ToSingle(obj);
			}
		}
		return 0f;
	}

	public static int ByIdAsInt(string id)
	{
		object obj = GSStaticData<GSProperties>.ByID(id)?.value;
		if (obj != null)
		{
			return Convert.ToInt32(obj);
		}
		return 0;
	}

	public static string ByIdAsString(string id)
	{
		object obj = GSStaticData<GSProperties>.ByID(id)?.value;
		if (obj != null)
		{
			return Convert.ToString(obj);
		}

		return null;
	}
}
