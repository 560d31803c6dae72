/*
 * Static-data record holding an introController name, empty by default.
 */
using UnityEngine;
using Core;

[System.Serializable]
public class GSBossIntro : GSStaticData<GSBossIntro>
{
	public string introController = Core.Str.EMPTY;
}
