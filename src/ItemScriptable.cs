/*
 * An asset describing one item: its localized name and description, icon, the AllItems value it
 * stands for, whether it has a use, whether the item rig is disabled, and 3D details with an
 * optional seasonal variant.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Telvivan/Items/New Item")]
public class ItemScriptable : ScriptableObject
{
    public LocalizedString itemName;
    public LocalizedString itemDescription;
    public bool hasUse;
    public bool disableItemRig = false;
    public Sprite itemIcon;
    public AllItems item;
    public Object3DDetailsScriptable details;
    public Optional<Object3DDetailsScriptable> christmasDetails;
}
