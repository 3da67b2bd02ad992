/*
 * When activated, passes the world positions of its two assigned transforms to the shared seller
 * manager to call a seller.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// BUNU SPAWN ET HARİTAYA
/// </summary>
public class YozgatSellerPoint : MonoBehaviour, IActivatable
{
    [SerializeField]
    private Transform point1, point2;

    
    public void Activate()
    {
        YozgatThink.SellerManager.CallSeller(point1.position, point2.position);
    }
}
