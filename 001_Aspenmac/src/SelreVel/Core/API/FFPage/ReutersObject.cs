/*
 * Decodes one page object from a byte buffer into a grid of text rows. The buffer holds a 2-byte
 * length, a 4-byte object id, then a terminated header "id rows columns" followed by one
 * terminated string per row. Each row is written into a space-filled buffer, with embedded escape
 * sequences moving the write position. Any exception while decoding resets every field, leaving
 * ObjectID -1 and Body null.
 */
using System;
using SelreVel.Core.Util;

namespace SelreVel.Core.API.FFPage
{
    public class ReutersObject
    {
        private int objectID;
        private int reutersID;
        private int len;
        private int rows;
        private int columns;
        private string[] body;

        internal ReutersObject(byte[] data)
        {
            var splitSpace = new char[] { ' ' };
            try
            {
                this.len = BytePacker.unpack2ByteNum(data, 0);
                this.objectID = BytePacker.unpack4ByteNum(data, 2);

                string header = BytePacker.unpackString(data, 6);
                // The header is split on spaces into at most three parts; fewer than three parts
                // make splits[2] throw, and the catch block resets the object.
                string[] splits = header.Split(splitSpace, 3);

                this.reutersID = int.Parse(splits[0].Trim());
                this.rows = int.Parse(splits[1].Trim());
                this.columns = int.Parse(splits[2].Trim());
                this.body = new string[this.rows];

                // Rows start right after the header text and its one-byte terminator.
                int index = 6 + (header.Length + 1); // header string + null/end-of-str
                int len_mod = 0;

                for (int y = 0; y < rows; y++)
                {
                    // Each row holds columns + 1 characters, prefilled with spaces, so unwritten
                    // positions stay blank.
                    char[] row = new char[columns + 1];

                    for (int i = 0; i < (columns + 1); i++)
                    {
                        row[i] = ' ';
                    }

                    string line = BytePacker.unpackString(data, index + len_mod);
                    // len_mod advances past this row's text and terminator, so the next row is
                    // read from where this one ended.
                    len_mod += line.Length + 1;

                    int index2 = 0;

                    for (int x = 0; x < line.Length; x++)
                    {
                        // Character 27 starts a sequence only when followed by '['; character 155
                        // starts one by itself.
                        if (line[x] == 27 || line[x] == 155)
                        {
                            int extraChar = (line[x] == 27) ? 1 : 0;

                            if (extraChar == 1)
                            {
                                if (line[x + 1] != '[')
                                {
                                    continue;
                                }
                            }

                            int digitStart = x + 1 + extraChar;
                            int digitEnd = digitStart;
                            while (digitEnd < line.Length && line[digitEnd] >= '0' && line[digitEnd] <= '9')
                            {
                                digitEnd++;
                            }
                            // The digits after the sequence start become the next write column;
                            // with no digits, int.Parse throws and the catch block resets the
                            // object.
                            index2 = int.Parse(line.Substring(digitStart, digitEnd - digitStart));

                            // Skips to the backtick that ends the sequence. The loop's x++ then
                            // steps past the backtick, so "ESC[5`AB" writes 'A' at column 5 and
                            // 'B' at column 6.
                            while ((line[x] != 0) && (line[x] != '`'))
                            {
                                x++;
                            }
                        }
                        else
                        {
                            if (line[x] == 0)
                            {
                                continue;
                            }

                            // Characters past the row buffer are dropped instead of wrapping to
                            // the next row.
                            if (index2 >= (columns + 1))
                            {
                                continue;
                            }

                            row[index2++] = line[x];
                        }
                    }

                    this.body[y] = new string(row);
                }
            }
            catch (Exception)
            {
                // Every field is reset, so a failed decode is recognised by ObjectID -1 and a null
                // Body.
                this.objectID = -1;
                this.reutersID = 0;
                this.len = 0;
                this.rows = 0;
                this.columns = 0;
                this.body = null;
            }
        }

        public int ObjectID
        {
            get
            {
                return this.objectID;
            }
        }

        public int ReutersID
        {
            get
            {
                return this.reutersID;
            }
        }

        public int Length
        {
            get
            {
                return this.len;
            }
        }

        public int Rows
        {
            get
            {
                return this.rows;
            }
        }

        public int Columns
        {
            get
            {
                return this.columns;
            }
        }

        public string[] Body
        {
            get
            {
                return this.body;
            }
        }

        public override string ToString()
        {
            return "ReutersObject " +
                "ObjectID: " + ObjectID +
                ", ReutersID: " + ReutersID +
                ", Length: " + Length +
                ", Rows: " + Rows +
                ", Columns: " + Columns +
                ", Body count: " + (Body == null ? 0 : Body.Length)
                ;
        }
    }
}
