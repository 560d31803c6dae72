/*
 * Stores pet definitions and attribute rows, both read into one static petImportObj on first use.
 * Pets and attribute rows sit in separate arrays, and lookups scan them linearly by ID. Attribute
 * rows also format their bonuses for display. The two cost helpers derive shard prices from a
 * pet's costModifier and petMod. Reset clears the cache, so the next call reloads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;

/// <summary>
/// This is the Pet Database
/// 
/// example usage:
///     List<PetDB.petAttributeObj> levels = PetDB.GetPetAttributes( new int[]{200011, 200012, 200010} );
///     foreach( PetDB.petAttributeObj petAttribute in levels ) {
///         Debug.Log("att id = " + petAttribute.ID + " star = " + petAttribute.stars);
///     }
///  
///     PetDB.petObj pet = PetDB.GetPetInfo(200000);
///     Debug.Log("pet name = " + pet.name + " img = " + pet.img + " maxStars = " + pet.maxStars );
/// </summary>
namespace DB {
    public class PetDB {
        [Serializable]
        public class petImportObj{
            public petObj[] pets;
            public petAttributeObj[] petAttributes;
        }
        
        [Serializable]
        //field names need to be exactly the same as the db table
        public class petObj{
            public int ID;
            public int maxStars;
            public int costModifier;
            public int petMod;
            public int property;
            public string name;
            public string img;
        }

        [Serializable]
        public class petAttributeObj{
            public int ID;
            public int petID;
            public int stars;
            public int hp;
            public int att;
            public int def;
            public int spd;
            public float crit;
            public float critDmg;
            public float special;
            public float penetration;
            
            public static string ConvertAttributeToString( int intAttribute ) {
                // Zero or negative values give an empty string, so a missing bonus displays
                // nothing; 5 becomes "+ 5".
                return intAttribute <= 0 ? string.Empty : string.Format( "+ {0}", intAttribute );
            }
            
            public static string ConvertAttributeToString( float floatAttribute ) {
                // Scales a fractional bonus to whole points before formatting, so 0.15 becomes 15
                // and then "+ 15".
                return ConvertAttributeToString( Mathf.RoundToInt( floatAttribute * 100 ) );
            }
            
            public override string ToString() {
                // Only the first positive stat is shown, in the order hp, att, def, spd, crit,
                // critDmg, special, penetration; later bonuses on the same row are ignored. Float
                // stats must exceed Core.Util.EPSILON. A crit of 0.25 reads "+ 25% CC", while
                // special carries no percent sign.
                if( hp > 0 ) {
                    return string.Format( "+ {0} HP", hp );
                }
                else if( att > 0 ) {
                    return string.Format( "+ {0} ATK", att );
                }
                else if( def > 0 ) {
                    return string.Format( "+ {0} DEF", def );
                }
                else if( spd > 0 ) {
                    return string.Format( "+ {0} SPD", spd );
                }
                else if( crit > Core.Util.EPSILON ) {
                    return string.Format( "+ {0}% CC", Mathf.RoundToInt( crit * 100 ) );
                }
                else if( critDmg > Core.Util.EPSILON ) {
                    return string.Format( "+ {0}% CD", Mathf.RoundToInt( critDmg * 100 ) );
                }
                else if( special > Core.Util.EPSILON ) {
                    return string.Format( "+ {0} SPC", Mathf.RoundToInt( special * 100 ) );
                }
                else if( penetration > Core.Util.EPSILON ) {
                    return string.Format( "+ {0}% PEN", Mathf.RoundToInt( penetration * 100 ) );
                }

                // Empty when no stat is positive.
                return string.Empty;
            }
        }
        private static petImportObj s_PetData = null;
        
		
		public static void Reset()
		{
            s_PetData = null;
		}

        public static void InitFromEditor() {
        }

        public static void Init() {
            // Load the bindata db with the DBFileHelper.
            TextAsset folderFile = DBFileHelper.TestLoadFromAB("PetDB");
            ObjectSerializer<petImportObj> objectSerializer = new ObjectSerializer<petImportObj>();
            // This result is replaced on the next line, so after Init s_PetData holds what was
            // read from the Resources path "bindata/PetDB".
            s_PetData = objectSerializer.GetSerializedObjectFromTextAsset(folderFile);
            ObjectSerializer<petImportObj> objectSerializer2 = new ObjectSerializer<petImportObj>();
            s_PetData = objectSerializer2.GetSerializedObjectFromResources("bindata/PetDB");
        }

        private static void InitFromJSON() {
        }

       
		
        public static List<petAttributeObj> GetPetAttributes( int[] attributeIDs ) {
            if( s_PetData == null ) {
                Init();
            }
            
            List<petAttributeObj> retVal = new List<petAttributeObj>();
            // Output follows the order of attributeIDs. A repeated input ID adds its row again, an
            // unknown ID adds nothing, and several rows that share one ID are all added.
            for( int i = 0; i < attributeIDs.Length; i++ ) {
            	for( int attAtts = 0; attAtts < s_PetData.petAttributes.Length; attAtts++ ) {
            		if( s_PetData.petAttributes[attAtts].ID == attributeIDs[i] ) {
            			retVal.Add( s_PetData.petAttributes[attAtts] );
            		}
            	}
            }
            return retVal;
        }

        /// <summary>
        /// Gets the pet information.
        /// </summary>
        /// <returns>The pet info.</returns>
        /// <param name="id">Identifier.</param>
        public static petObj GetPetInfo( int id ) {
            if( s_PetData == null ) {
                Init();
            }
            
            // The first pet whose ID matches wins; no match falls through to null.
            for( int j = 0; j < s_PetData.pets.Length; j++ ) {
                if( s_PetData.pets[j].ID == id ) {
                    return s_PetData.pets[j];
                }
            } // end for j
            
            return null;;
        }
		
        
        /// shards needed to unequip a pet
        public static int GetPetUnequipCost(int pID, int stars) {
            PetDB.petObj pet = PetDB.GetPetInfo(pID);
            // pID must exist, or pet is null and the field access throws. With costModifier 100,
            // petMod 20 and stars 3: 0.2 × (100 + 20 × 2) = 28 shards.
            return Mathf.RoundToInt( 0.2f * (pet.costModifier + pet.petMod *(stars - 1)) );
		}
        
        /// shards needed to upgrade a pet to the next star level
        public static int GetPetUpgradeCost(int pID, int stars) {
            PetDB.petObj pet = PetDB.GetPetInfo(pID);
            // Uses the same base as the unequip cost but scales it by 0.5 instead of 0.2; the same
            // example values give 0.5 × 140 = 70 shards.
            return Mathf.RoundToInt( 0.5f * (pet.costModifier + pet.petMod *(stars - 1)) );
        }
    } 
}
