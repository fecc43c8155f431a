using UnityEngine;

/// <summary>
/// Shows a flags enum as a bit mask in the inspector; it has no effect at run time.
/// </summary>
public class BitMaskAttribute : PropertyAttribute
{
    public System.Type m_propType;

    public BitMaskAttribute(System.Type type)
    {
        m_propType = type;
    }
}
