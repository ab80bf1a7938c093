/*
 * Serializable prize entry pairing a prize type with a weight and sub-weights.
 */
using UnityEngine;
using Torrobex.Game;

[System.Serializable]
public class PrizeWeight
{
    public PrizeType type;
    public int weight;

    public ValWeightSetInt subWeight;
}
