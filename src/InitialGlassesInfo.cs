/*
 * Pairs a glasses box with its item id; an unfound id means none.
 */
using System;
using SocialSimulator.Data;

[Serializable]
public class InitialGlassesInfo
{
	public TradeItemBox ItemBox;

	public long GlassesId;
}
