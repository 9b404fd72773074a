/*
 * Holds an open shop's seller, money, items or animals on sale, and buy entries keyed by both item
 * and ShopSource, with a running net total.
 */
using SocialSimulator.Data;
using System;
using System.Collections.Generic;

public class ShopDescription
{
    public int CurrentMoney;
    public Character Seller;
}

public class CurrentShop
{
    public ShopDescription Description;
    public Dictionary<ItemOrAnimal, int> Selling;
    public Dictionary<Tuple<ItemOrAnimal, ShopSource>, int> Buying;
    public int CurrentNet;
    public Character Seller;

    public CurrentShop()
    {
    }
}
