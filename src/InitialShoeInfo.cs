/*
 * Pairs a shoe box with the item id it selects.
 */
using System;
using SocialSimulator.Data;

[Serializable]
public class InitialShoeInfo
{
	public TradeItemBox ItemBox;

	public long ShoeId;
}
