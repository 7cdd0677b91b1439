/*
 * Two helpers used across the program. BufferUtils is a set of static routines that clear, compare
 * and checksum byte arrays, pack and unpack 32-bit unsigned values in host byte order through
 * arrays, BinaryReaders and MemoryStreams, and write arrays to files. ProgEl is a record
 * describing one editable parameter shown as a TreeNode. The array read and write pair advances a
 * caller-held offset by four bytes per call, so consecutive calls walk through a buffer field by
 * field. ProgEl's four constructors all lead into one private setup routine, and its combo setters
 * copy labels and values into fresh parallel arrays.
 */
using galneTra.Prog;
using System;
using System.IO;
using System.Windows.Forms;

namespace galneTra
{
	public class BufferUtils
	{
		/// <summary>
		/// Only the first sizeInBytes entries are cleared, so the caller must keep that count
		/// within the array length.
		/// </summary>
		public static void zeroBuffer(byte[] srcBuffer, int sizeInBytes)
		{
			for (int i = 0; i < sizeInBytes; i++)
			{
				srcBuffer[i] = 0;
			}
		}

		/// <summary>
		/// Compares the first sizeInBytes bytes as unsigned values and stops at the first
		/// difference: {1,5} against {1,7} gives -1 at index 1, and equal prefixes give 0.
		/// </summary>
		public static int cmpBuffer(byte[] buf1, byte[] buf2, int sizeInBytes)
		{
			int b;

			for (b = 0; b < sizeInBytes; b++)
			{
				if (buf1[b] < buf2[b])
				{
					return -1;
				}
				else if (buf1[b] > buf2[b])
				{
					return 1;
				}
			}

			return 0;
		}

		/// <summary>
		/// The byte sum wraps modulo 256, so bytes 200 and 100 sum to 300, which is returned as 44.
		/// </summary>
		public static byte calcChecksumAsByte(byte[] srcBuffer, int howManyBytes)
		{
			byte ret = 0;

			for (int i = 0; i < howManyBytes; i++)
			{
				ret += srcBuffer[i];
			}
			return ret;
		}

		/// <summary>
		/// Same sum without the 8-bit wrap, so bytes 200 and 100 give 300.
		/// </summary>
		public static UInt32 calcChecksumAsUInt(byte[] srcBuffer, int howManyBytes)
		{
			UInt32 ret = 0;

			for (int i = 0; i < howManyBytes; i++)
			{
				ret += srcBuffer[i];
			}
			return ret;
		}

		/// <summary>
		/// Stores val at offsetInBytes in BitConverter's host byte order, then moves the offset
		/// past the four written bytes so the next write follows directly. readUInt reverses this.
		/// </summary>
		public static void writeUInt(byte[] dst, ref int offsetInBytes, UInt32 val)
		{
			System.Buffer.BlockCopy(BitConverter.GetBytes(val), 0, dst, offsetInBytes, sizeof(UInt32));
			offsetInBytes += sizeof(UInt32);
		}

		public static UInt32 readUInt(byte[] srcBuffer, ref int offsetInBytes)
		{
			UInt32 uint_retVal = BitConverter.ToUInt32(srcBuffer, offsetInBytes);
			offsetInBytes = offsetInBytes + sizeof(UInt32);

			return uint_retVal;
		}

		/// <summary>
		/// Reads four bytes from the current position. If the stream ends sooner, ReadBytes returns
		/// a shorter array and ToUInt32 throws.
		/// </summary>
		public static UInt32 readUINT(BinaryReader fs)
		{
			UInt32 uint_retVal = BitConverter.ToUInt32(fs.ReadBytes(4), 0);
			return uint_retVal;
		}

		/// <summary>
		/// out_array must already hold at least numUINTToRead elements; values are filled in stream
		/// order.
		/// </summary>
		public static void readUINTArray(BinaryReader fs, UInt32 numUINTToRead, ref UInt32[] out_array)
		{
			for (UInt32 i = 0; i < numUINTToRead; i++)
			{
				out_array[i] = readUINT(fs);
			}
		}


		public static Boolean writeToFile(Byte[] srcArray, int sizeInBytes,
			string fileName,
			FileMode fMode)
		{
			// Any failure while opening or writing the file is reported only as false.
			try
			{
				FileStream fs = new FileStream(fileName, fMode);
				BinaryWriter binWriter = new BinaryWriter(fs);
				binWriter.Write(srcArray, 0, sizeInBytes);
				binWriter.Close();

				fs.Close();
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Both files are attempted even if the first write fails; the result counts the successes,
		/// from 0 to 2.
		/// </summary>
		public static byte writeToFileTwice(Byte[] srcArray, int sizeInBytes,
			string fileName1,
			string fileName2,
			FileMode fMode)
		{
			byte nWritten = 0;

			if (writeToFile(srcArray, sizeInBytes, fileName1, fMode))
			{
				nWritten++;
			}

			if (writeToFile(srcArray, sizeInBytes, fileName2, fMode))
			{
				nWritten++;
			}

			return nWritten;
		}


		public static void writeUINTtoMs(MemoryStream ms, UInt32 v)
		{
			byte[] src = new byte[4];
			System.Buffer.BlockCopy(BitConverter.GetBytes(v), 0, src, 0, 4);
			ms.Write(src, 0, 4);
		}

		/// <summary>
		/// One scratch buffer is reused for every element, and srcArray must hold at least
		/// nUINTToWrite values.
		/// </summary>
		public static void writeUINTArraytoMs(MemoryStream ms, UInt32[] srcArray, UInt32 nUINTToWrite)
		{
			byte[] buf4 = new byte[4];
			for (UInt32 i = 0; i < nUINTToWrite; i++)
			{
				System.Buffer.BlockCopy(BitConverter.GetBytes(srcArray[i]), 0, buf4, 0, 4);
				ms.Write(buf4, 0, 4);
			}
		}

	}

	/// <summary>
	/// Holds one entry of a parameter tree: the TreeNode shown to the user, the value as a decimal
	/// or a string, its allowed range and how it is edited (eShow).
	/// </summary>
	internal class ProgEl
	{
		public TreeNode pNode;
		public string ParamKey;
		public byte SelNum;
		public byte ArrayIndex;
		public decimal value;
		public string valueString;
		public eShow whatToShow;
		public decimal MinVal;
		public string labelDesc = "";
		public decimal MaxVal = 255;
		public int dummy;
		public bool readOnly;
		private string additionalParam1 = "";
		public string[] ComboLabels;
		public decimal[] ComboValues;

		public enum eShow
		{
			numericUpDown,
			combo,
			action,
			message,
			none
		}

		private void priv_setup(decimal valueDecimalIN, string valueStringIN, string ParamKeyP, byte SelNumP,
							byte ArrayIndexP, string labelNode, string labelDescP, int MinValP,
							int MaxValP, eShow whatToShowIN, bool readOnlyP, int TagIndex)
		{
			additionalParam1 = "";
			this.value = valueDecimalIN;
			this.valueString = valueStringIN;
			this.ParamKey = ParamKeyP;
			this.SelNum = SelNumP;
			this.ArrayIndex = ArrayIndexP;
			this.pNode = new TreeNode(labelNode);
			// The node's Tag carries TagIndex so that a selected TreeNode can be mapped back to
			// its entry.
			this.pNode.Tag = TagIndex;
			this.labelDesc = labelDescP;
			this.MinVal = MinValP;
			this.MaxVal = MaxValP;
			this.whatToShow = whatToShowIN;
			this.readOnly = readOnlyP;
			dummy = 0;
		}

		public ProgEl(int valueP, string ParamKeyP, byte SelNumP, byte ArrayIndexP, string labelNode, string labelDescP, int MinValP,
							int MaxValP, eShow whatToShowIN, bool readOnlyP, int TagIndex)
		{
			priv_setup((decimal)valueP, "", ParamKeyP, SelNumP, ArrayIndexP, labelNode, labelDescP, MinValP,
							MaxValP, whatToShowIN, readOnlyP, TagIndex);
		}

		public ProgEl(decimal valueP, string ParamKeyP, byte SelNumP, byte ArrayIndexP, string labelNode, string labelDescP, int MinValP,
							int MaxValP, eShow whatToShowIN, bool readOnlyP, int TagIndex)
		{
			priv_setup(valueP, "", ParamKeyP, SelNumP, ArrayIndexP, labelNode, labelDescP, MinValP,
							MaxValP, whatToShowIN, readOnlyP, TagIndex);
		}

		public ProgEl(double valueP, string ParamKeyP, byte SelNumP, byte ArrayIndexP, string labelNode, string labelDescP, int MinValP,
						int MaxValP, eShow whatToShowIN, bool readOnlyP, int TagIndex)
		{
			priv_setup((decimal)valueP, "", ParamKeyP, SelNumP, ArrayIndexP, labelNode, labelDescP, MinValP,
							MaxValP, whatToShowIN, readOnlyP, TagIndex);
		}

		/// <summary>
		/// String-valued entries keep value at 0 and carry their content in valueString.
		/// </summary>
		public ProgEl(string valueStringP, string ParamKeyP, byte SelNumP, byte ArrayIndexP, string labelNode, string labelDescP, int MinValP,
						int MaxValP, eShow whatToShowIN, bool readOnlyP, int TagIndex)
		{
			priv_setup(0, valueStringP, ParamKeyP, SelNumP, ArrayIndexP, labelNode, labelDescP, MinValP,
							MaxValP, whatToShowIN, readOnlyP, TagIndex);
		}

		public void setAdditionalParam1(string s)
		{
			additionalParam1 = s;
		}

		public string getAdditionalParam1()
		{
			return additionalParam1;
		}

		/// <summary>
		/// Replaces both arrays with new ones of size sizeC, copying index by index so labels and
		/// values stay paired. Both inputs need at least sizeC entries.
		/// </summary>
		public void setComboValues(string[] CLabels, decimal[] CValues, int sizeC)
		{
			ComboValues = new decimal[sizeC];
			ComboLabels = new string[sizeC];
			for (int i = 0; i < sizeC; i++)
			{
				ComboValues[i] = CValues[i];
				ComboLabels[i] = CLabels[i];
			}
		}

		public void setComboValues(string[] CLabels, byte[] CValues, int sizeC)
		{
			ComboValues = new decimal[sizeC];
			ComboLabels = new string[sizeC];
			for (int i = 0; i < sizeC; i++)
			{
				ComboValues[i] = CValues[i];
				ComboLabels[i] = CLabels[i];
			}
		}


		/// <summary>
		/// Each item's Value is passed through Convert.ToDecimal, so it must be convertible to
		/// decimal.
		/// </summary>
		public void setComboValues(System.Collections.Generic.List<ComboItem> items)
		{
			ComboValues = new decimal[items.Count];
			ComboLabels = new string[items.Count];
			for (int i = 0; i < items.Count; i++)
			{
				ComboValues[i] = Convert.ToDecimal(items[i].Value);
				ComboLabels[i] = items[i].Text;
			}
		}

		public void setLabelNode(string text)
		{
			if (this.pNode != null)
			{
				this.pNode.Text = text;
			}
		}

		public void setDescription(string text)
		{
			labelDesc = text;
		}

		public void setWhatToShow(ProgEl.eShow what)
		{
			this.whatToShow = what;
		}

		public void setValueP(int p)
		{
			this.value = p;
		}


	}
}
