/*
 * Looks up a tooltip row by ID. It returns null for an empty ID, unloaded data or an unknown ID
 * instead of throwing.
 */
using UnityEngine;

[System.Serializable]
public class GSContextualTooltip : GSStaticData<GSContextualTooltip> 
{
    public string tooltipID = string.Empty;
    
    static public GSContextualTooltip GetContextualTooltipByID( string id )
    {
        if( string.IsNullOrEmpty(id) )
        {
            return null;  
        }
        
        if(data == null)
        {
            return null;  
        }
        
        if(!data.ContainsKey(id))
        {
            return null;
        }
        
        return data[id];
    }
}
