/*
 * Pairs a CardModel with a flag for the user's main card and a document-group list that starts
 * empty; CardName and ToString both give the card's name, or null when Card is null.
 */
using EdModels;
using System;
using System.Collections.Generic;

namespace SylaVia
{
	public class CardFullModel
	{
		public CardFullModel(bool isMain, CardModel card)
		{
			IsMain = isMain;
			Card = card;
			DocGroups = new List<EdDocGroupModel>();
		}

		public Uri? IsMainImage { get; set; }

		///<summary>INFO! Доп. реквизит для обозначения основной карточки пользователя</summary>
		public bool IsMain { get; }

		public CardModel Card { get; }

		public List<EdDocGroupModel> DocGroups { get; internal set; }

		public string? CardName => Card?.Name;

		public override string? ToString()
		{
			return Card?.Name;
		}
	}
}
