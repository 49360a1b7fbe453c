using System;
using System.Collections.Generic;
using System.Text;

namespace SelreVel.Core.API.ThaiNews
{
	/// <summary>
	/// A message of the Thai news service, carried in the data of a ThaiNewsRqst, ThaiNewsResp or ThaiNewsNotice:
	/// its type in the first byte, then its fields in order (numbers big-endian, strings UTF-8 and byte strings
	/// after their 2-byte length, flags one byte each).
	/// </summary>
	public class TQNewsMessageBase
	{
		private readonly List<byte> output;
		private readonly byte[] input;
		private int position;
		private byte[] data;

		/// <summary>a message to send, its fields written after the type</summary>
		protected TQNewsMessageBase(int messageType)
		{
			output = new List<byte>();
			output.Add((byte)messageType);
		}

		/// <summary>a message read, its fields read in order after the type</summary>
		protected TQNewsMessageBase(byte[] data)
		{
			input = data;
			this.data = data;
			position = 1;
		}

		/// <summary>builds the message class of the type in data; symbolInHeadline: the headlines carry their symbol</summary>
		public static TQNewsMessageBase factory(byte[] data, bool symbolInHeadline)
		{
			switch (data[0])
			{
				case TQMessageType.OpenServiceResponse:
					return new TQOpenServiceResp(data);
				case TQMessageType.HeadlineResponse:
					return new TQHeadlineReturn(data, symbolInHeadline);
				case TQMessageType.HeadlineNotice:
					return new TQHeadlineNotice(data, symbolInHeadline);
				case TQMessageType.Story:
					return new TQStoryResp(data);
				default:
					return new TQNewsMessageBase(data);
			}
		}

		public int getMessageType()
		{
			return Data[0];
		}

		/// <summary>the message's bytes</summary>
		public byte[] Data
		{
			get
			{
				if (data == null)
					data = output.ToArray();
				return data;
			}
		}

		protected void WriteInt(int value)
		{
			output.Add((byte)(value >> 24));
			output.Add((byte)(value >> 16));
			output.Add((byte)(value >> 8));
			output.Add((byte)value);
		}

		protected void WriteBool(bool value)
		{
			output.Add(value ? (byte)1 : (byte)0);
		}

		protected void WriteBytes(byte[] value)
		{
			output.Add((byte)(value.Length >> 8));
			output.Add((byte)value.Length);
			output.AddRange(value);
		}

		protected void WriteString(string value)
		{
			WriteBytes(Encoding.UTF8.GetBytes(value ?? ""));
		}

		protected int ReadInt()
		{
			int value = (input[position] << 24) | (input[position + 1] << 16) | (input[position + 2] << 8) | input[position + 3];
			position += 4;
			return value;
		}

		protected bool ReadBool()
		{
			return input[position++] != 0;
		}

		protected byte[] ReadBytes()
		{
			int length = (input[position] << 8) | input[position + 1];
			byte[] value = new byte[length];
			Array.Copy(input, position + 2, value, 0, length);
			position += 2 + length;
			return value;
		}

		protected string ReadString()
		{
			return Encoding.UTF8.GetString(ReadBytes());
		}

		/// <summary>a list of highlights: its count, then each one's position and length</summary>
		protected List<TQHilite> ReadHilites()
		{
			int count = ReadInt();
			List<TQHilite> hilites = new List<TQHilite>(count);
			for (int i = 0; i < count; i++)
			{
				TQHilite hilite = new TQHilite();
				hilite.Position = ReadInt();
				hilite.Length = ReadInt();
				hilites.Add(hilite);
			}
			return hilites;
		}

		/// <summary>a headline: its news ID, display time (seconds since 1970), source, text, symbol (when carried), categories and keywords</summary>
		protected TQHeadline ReadHeadline(bool symbolInHeadline)
		{
			TQHeadline headline = new TQHeadline();
			headline.NewsID = ReadBytes();
			headline.DisplayTime = ReadInt();
			headline.Source = ReadString();
			headline.Headline = ReadString();
			if (symbolInHeadline)
				headline.Symbol = ReadString();
			headline.Categories = ReadString();
			headline.Keywords = ReadString();
			return headline;
		}
	}
}
