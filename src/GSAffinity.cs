/*
 * Static-data record type that adds no fields beyond GSStaticData.
 */
using Core;

[System.Serializable]
public class GSAffinity : GSStaticData<GSAffinity> {

}
