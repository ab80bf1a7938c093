/*
 * Holds an int as value XOR a random key and draws a new key on every Set, which then raises
 * OnChanged. Increment and both casts go through Get, Set and the constructor.
 */
using System;

namespace Torrobex.Game {
/// <summary>
/// Int kept XOR-masked in memory so it cannot be found by value.
/// </summary>
public class SecureInt
{
    static readonly Random rnd = new Random();

    int key;
    int masked;

    public event Action OnChanged;

    public SecureInt(int value)
    {
        // Example: value 5 with key 3 stores 6, and Get returns 6 ^ 3 = 5.
        key = rnd.Next();
        masked = value ^ key;
    }

    public int Get()
    {
        return masked ^ key;
    }

    public void Set(int value)
    {
        key = rnd.Next();
        masked = value ^ key;
        // Listeners run after both fields are updated, so they read the new value. Construction
        // raises nothing.
        if (OnChanged != null) OnChanged();
    }

    public void Increment(int delta)
    {
        Set(Get() + delta);
    }

    public static explicit operator int(SecureInt s)
    {
        return s.Get();
    }

    public static explicit operator SecureInt(int value)
    {
        return new SecureInt(value);
    }

    public override string ToString()
    {
        return Get().ToString();
    }
}
}
