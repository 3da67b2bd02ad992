/*
 * Points each post-it panel at an ad index; combination 2 gives panels 0,1,2 indices 12,13,14.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class PostitDiz : MonoBehaviour {
   [SerializeField]
   private AdPanelFullscreen[] postits;

   public void SetCombinationIndex(int combinationIndex) {
      for (int i = 0; i < postits.Length; ++i) {
         postits[i].SetAdIndexAndUpdate(combinationIndex * 4 + i + 4);
      }
   }
}
