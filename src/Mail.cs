/*
 * Converts mail between a live form, which holds Character and StaticItem references, and a save
 * form, which holds integer indices and ItemSave values. Both directions use the same
 * allCharacters list: saving stores each character's position in it, and loading indexes back into
 * it, so the list must have the same order at both points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;

public class Mail
{
    /// <summary>
    /// Holds a fixed label for each of the five quest statuses.
    /// </summary>
    public static Dictionary<MailQuestStatus, string> MailQuestStatusString = new Dictionary<MailQuestStatus, string>()
    {
        { MailQuestStatus.PENDING, "Quest Status - Pending" },
        { MailQuestStatus.ACCEPTED, "Quest Status - Accepted" },
        { MailQuestStatus.REJECTED, "Quest Status - Rejected" },
        { MailQuestStatus.EXPIRED, "Quest Status - Expired" },
        { MailQuestStatus.CANCELLED, "Quest Status - Cancelled" }
    };

    public MailType MailType;
    public BoardQuest Quest;
    public MailQuestStatus QuestStatus;
    public string Title;
    public StringTableId StringTable = StringTableId.MAIL;
    public string Message;
    public Character Sender;
    public Character[] Concerns;
    public bool Read;
    public Tuple<StaticItem, int, bool>[] Items;
    public long Date;

    public Mail()
    {
    }

    public Mail(MailSave save, List<Character> allCharacters)
    {
        this.MailType = save.MailType;
        if (save.Quest != null) this.Quest = new BoardQuest(save.Quest, allCharacters);
        this.QuestStatus = save.QuestStatus;
        this.Title = save.Title;
        this.StringTable = save.StringTable;
        this.Message = save.Message;
        // -1 marks no sender. Any other value is used directly as an index, so a value outside
        // allCharacters throws ArgumentOutOfRangeException.
        this.Sender = (save.Sender == -1 ? null : allCharacters[save.Sender]);
        this.Concerns = (save.Concerns == null ? null : save.Concerns.Select(c => c == -1 ? null : allCharacters[c]).ToArray());
        this.Read = save.Read;
        // A null item list in the save loads as an empty array, so Items is never null after
        // loading. For example, when save.Items is null, Length is 0 and the loop is skipped.
        this.Items = new Tuple<StaticItem, int, bool>[save.Items == null ? 0 : save.Items.Length];
        for (int i = 0; i < this.Items.Length; i++)
        {
            this.Items[i] = new Tuple<StaticItem, int, bool>(new StaticItem(save.Items[i].Item1), save.Items[i].Item2, save.Items[i].Item3);
        }
        this.Date = save.Date;
    }
}

public class MailSave
{
    public MailType MailType;
    public BoardQuestSave Quest;
    public MailQuestStatus QuestStatus;
    public string Title;
    public StringTableId StringTable = StringTableId.MAIL;
    public string Message;
    public int Sender;
    public int[] Concerns;
    public bool Read;
    public Tuple<ItemSave, int, bool>[] Items;
    public long Date;

    public MailSave()
    {
    }

    public MailSave(Mail mail, List<Character> allCharacters)
    {
        this.MailType = mail.MailType;
        this.Quest = mail.Quest == null ? null : new BoardQuestSave(mail.Quest, allCharacters);
        this.QuestStatus = mail.QuestStatus;
        this.Message = mail.Message;
        this.Title = mail.Title;
        this.StringTable = mail.StringTable;
        // IndexOf returns -1 for a sender missing from allCharacters, as it does here for null,
        // and both load back as null.
        this.Sender = mail.Sender == null ? -1 : allCharacters.IndexOf(mail.Sender);
        // A concerned character missing from allCharacters is stored as -1, which the loading
        // constructor loads as null, as it does a missing sender.
        this.Concerns = mail.Concerns == null ? null : mail.Concerns.Select(c => allCharacters.IndexOf(c)).ToArray();
        this.Read = mail.Read;
        this.Items = new Tuple<ItemSave, int, bool>[mail.Items == null ? 0 : mail.Items.Length];
        for (int i = 0; i < this.Items.Length; i++)
        {
            // The int and bool of each tuple are kept as they are. Only the item is converted,
            // through ItemSave.Create, which the loading constructor reverses with new StaticItem.
            this.Items[i] = new Tuple<ItemSave, int, bool>(ItemSave.Create(mail.Items[i].Item1), mail.Items[i].Item2, mail.Items[i].Item3);
        }
        this.Date = mail.Date;
    }
}
