using UnityEngine;

/// <summary>
/// A single value, or a random range when it has a max. Used as a float it gives its current
/// value, which is rolled when it is made and again by Randomise.
/// </summary>
[System.Serializable]
public class MinMaxRange
{
    public float m_min = 0.0f;
    public float m_max = 0.0f;
    public bool m_hasMax = false;

    [SerializeField, HideInInspector]
    private float m_value = 0.0f;

    public MinMaxRange(float value)
    {
        m_min = value;
        m_value = value;
    }

    public MinMaxRange(float min, float max)
    {
        m_min = min;
        m_max = max;
        m_hasMax = true;
        Randomise();
    }

    /// <summary>
    /// Only a range that can give nothing but 0.
    /// </summary>
    public bool IsZero()
    {
        return m_min == 0.0f && (!m_hasMax || m_max == 0.0f);
    }

    public void Randomise()
    {
        m_value = GetRandom();
    }

    public float GetRandom()
    {
        return m_hasMax ? Random.Range(m_min, m_max) : m_min;
    }

    public static implicit operator float(MinMaxRange range)
    {
        return range.m_value;
    }
}
