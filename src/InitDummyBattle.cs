/*
 * Offers one static method; calling it performs no work.
 */
using UnityEngine;

public class InitDummyBattle {
    public static void initDummyData(){
    }
}
