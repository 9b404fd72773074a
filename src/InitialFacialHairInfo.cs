/*
 * Pairs a beard box with its item id; an unfound id means none.
 */
using System;
using SocialSimulator.Data;

[Serializable]
public class InitialFacialHairInfo
{
	public TradeItemBox ItemBox;

	public long BeardId;
}
