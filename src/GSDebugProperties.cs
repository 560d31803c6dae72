/*
 * Reads debug values stored as untyped objects and converts them with System.Convert to float, int
 * or string.
 */
using System;




[System.Serializable]
public class GSDebugProperties : GSStaticData<GSDebugProperties> 
{
    public object value;

    /// <summary>
    /// Each reader returns its default (0f, 0 or null) when the row is missing or its value is
    /// null. A value that Convert cannot turn into the type throws instead.
    /// </summary>
    static public float ByIdAsFloat(string id)
    {
        GSDebugProperties m = GSDebugProperties.ByID(id);
        if(m != null)
        {
            var v = m.value;
            if(v != null)
            {
                return Convert.ToSingle(v);
            }
        }

        return 0.0f;
    }

    static public int ByIdAsInt(string id)
    {
        GSDebugProperties m = GSDebugProperties.ByID(id);
        if(m != null)
        {
            var v = m.value;
            if(v != null)
            {
                return Convert.ToInt32(v);
            }
        }

        return 0;
    }

    static public string ByIdAsString(string id)
    {
        GSDebugProperties m = GSDebugProperties.ByID(id);
        if(m != null)
        {
            var v = m.value;
            if(v != null)
            {
                return Convert.ToString(v);
            }
        }

        return null;
    }
}
