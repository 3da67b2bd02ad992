using UnityEngine;

/// <summary>Shows a serialized field in the Inspector without letting it be edited.</summary>
public class ShowOnlyAttribute : PropertyAttribute
{
}
