using System;
using System.Text;
using Com.HP.App.HPTools.HPDebug;

namespace Com.HP.App.HPFaxUtilities
{
	/// <summary>
	/// Holds the phone book entries that belong to a fax group as a bit array, in the
	/// layout the device firmware uses.  The layout must be kept as it is so that the
	/// group data stays compatible with the existing device code.
	/// </summary>
	public class FaxPhoneBookGroup
	{
		//
		// Constants
		//
		// A group can hold up to 400 phone book entries, one bit per entry
		// (50 bytes, written as a string of 100 hex characters).
		private const int _faxBFIMaxPhBkEntries = 400;
		/// <summary>
		/// 400 entries at 4 per hex character gives exactly 100 characters. The string constructor
		/// rejects any other length.
		/// </summary>
		private const int _faxBFIMaxGroupStrLen = 100;

		// Array to hold all possible entries in the group.
		private byte[] _groupEntries;
		private int _byteArraySize;

		// Number of bits available in the byte array.
		private int _numStorageBits;
		private int _maxPhBkEntries;

		private int _bitIndex;

		//
		// Constructors
		//
		public FaxPhoneBookGroup()
		{
			// 400 entries / 8 = 50 bytes with no remainder, already even, so the array is 50 bytes
			// and holds 400 bits.
			_maxPhBkEntries = _faxBFIMaxPhBkEntries;
			if (_maxPhBkEntries%8 == 0)
			{
				_byteArraySize = _maxPhBkEntries / 8;	// 8 bits per byte
			}
			else
			{
				_byteArraySize = (_maxPhBkEntries / 8) + 1;
			}

			// Values are aligned on an integer boundary (2 Bytes)
			if (_byteArraySize%2 != 0)
				_byteArraySize++;

			_numStorageBits = _byteArraySize * 8;
			
			_groupEntries = new byte[_byteArraySize];

			// Now reset each byte in the bytearray to '0'
			for (_bitIndex=0; _bitIndex < _byteArraySize; _bitIndex++)
			{
				_groupEntries[_bitIndex] = 0;
			}
		}

		// overloaded constructor with int rray as a param
		public FaxPhoneBookGroup(int[] groupEntries)
		{
			_maxPhBkEntries = _faxBFIMaxPhBkEntries;
			if (_maxPhBkEntries%8 == 0)
			{
				_byteArraySize = _maxPhBkEntries / 8;	// 8 bits per byte
			}
			else
			{
				_byteArraySize = (_maxPhBkEntries / 8) + 1;
			}

			// Values are aligned on an integer boundary (2 Bytes)
			if (_byteArraySize%2 != 0)
				_byteArraySize++;

			_numStorageBits = _byteArraySize * 8;
			
			_groupEntries = new byte[_byteArraySize];

			// Now reset each byte in the bytearray to '0'
			for (_bitIndex=0; _bitIndex < _byteArraySize; _bitIndex++)
			{
				_groupEntries[_bitIndex] = 0;
			}

			// Now add each item in the array...
			for (int j=0; j < groupEntries.Length; j++)
			{
				AddEntryToGroup(groupEntries[j]);
			}

			DebugOutput.WriteLine("FaxPhoneBookGroup: Exiting constructor using Integer array.", 4);

		}

		// overloaded constructor with string rray as a param
		public FaxPhoneBookGroup(string groupEntriesString)
		{
			_maxPhBkEntries = _faxBFIMaxPhBkEntries;
			if (_maxPhBkEntries%8 == 0)
			{
				_byteArraySize = _maxPhBkEntries / 8;	// 8 bits per byte
			}
			else
			{
				_byteArraySize = (_maxPhBkEntries / 8) + 1;
			}

			// Values are aligned on an integer boundary (2 Bytes)
			if (_byteArraySize%2 != 0)
				_byteArraySize++;

			_numStorageBits = _byteArraySize * 8;
			
			_groupEntries = new byte[_byteArraySize];

			// Check to be sure the string is valid
			// The string contains 50 single bytes (each of which are comprised of 2 ascii chracters
			// because they are hex values)...
			if (groupEntriesString.Length != _faxBFIMaxGroupStrLen)
			{
				throw new Exception("Invalid String format.  Group string must contain exactly " + _faxBFIMaxGroupStrLen + "characters.");
			}

			// Assign the storage values based upon this string
			// We know there are 100 possibilities here, and there are 50 array entries in the wtring.
			int bArrayIndex = 0;
			int numBytes = 0;
			int intValue = 0;

			// Two characters per byte: 50 bytes use all 100 characters, so both bounds end
			// together.
			for (bArrayIndex = 0, numBytes = 0; (bArrayIndex < _byteArraySize) && (numBytes < groupEntriesString.Length); bArrayIndex++, numBytes+=2)
			{
				// Each Hex number consists of a padded string..  We need to parse in each padded number to 
				// get the actual byte value.
				intValue = int.Parse(groupEntriesString.Substring(numBytes, 2),System.Globalization.NumberStyles.HexNumber);

				// Unforunately, we need to SwapBits here as well.  This will set the first bit in position 1, the second bit in position 2, 
				// the third bit in position 3 so on and so forth...
				_groupEntries[bArrayIndex] = (byte)BitSwap(intValue);
			}

			DebugOutput.WriteLine("FaxPhoneBookGroup(string) constructor complete!", 5);
		}


		//
		// Public laymans interface for user...
		//
		public void AddEntryToGroup(int index)
		{
			_groupEntries[ByteNum(index)] |= BitMask (index);
    	}
    
    	public void RemoveEntryFromGroup(int index)
		{
			_groupEntries[ByteNum(index)] &= (byte)~BitMask(index);
		}

		/// <summary>
		/// Clears entries 1 through 400 one bit at a time.
		/// </summary>
		public void RemoveAllEntriesFromGroup()
		{
			for (int j = 1; j <= _maxPhBkEntries; j++)
			{
				RemoveEntryFromGroup(j);
			}
		}
    
    	public bool IsGroupEmpty ()
		{
			for (int j=0; j < _groupEntries.Length; j++)
			{
				byte aValue = _groupEntries[j];

				if (aValue != 0)
				{
					return false;
				}
			}
    
			return true;
		}

		public bool IsEntryInGroup(int index)
		{
			bool retVal = false;

			if ((_groupEntries[ByteNum(index)] & BitMask (index)) != 0)
			{
				retVal = true;
			}
    
			return retVal;
		}

		/// <summary>
		/// Returns the live array, not a copy; changing it changes the group.
		/// </summary>
		public byte[] GetGroupEntries ()
		{
			return _groupEntries;
		}
    
		/// <summary>
		/// Lists members in ascending order separated by commas, e.g. "1,5,12". An empty group
		/// gives an empty string, and the trailing comma is removed only when something was
		/// appended.
		/// </summary>
		public string GetGroupEntriesString ()
		{
			StringBuilder theString = new StringBuilder();
			int j;
			bool isItEmpty = true;

			// Hard-wire to be sure the list is correctly ordered....
			for (j = 1; j <= _faxBFIMaxPhBkEntries; j++)
			{
				if (IsEntryInGroup(j))
				{
					isItEmpty = false;
					theString.Append(j).Append(',');
				}
			}
    
			if (!isItEmpty)
			{
				theString.Remove(theString.Length-1, 1);
			}

			return theString.ToString();
		}

		/// <summary>
		/// Returns null, not an empty array, when the group has no entries.
		/// </summary>
		public int[] GetGroupEntriesIntArray ()
		{
			int[] theArray = null;
			
			for (int j = 1; j <= _faxBFIMaxPhBkEntries; j++)
			{
				if (IsEntryInGroup(j))
				{
					theArray = GrowGroupEntryArrayByOne (theArray);	
					theArray[theArray.Length-1] = j;
				}
			}
    
			return theArray;
		}

		private int[] GrowGroupEntryArrayByOne (int[] ary)
		{
			int[] retval = null;

			if (ary == null)
				retval = new int[1];
			else
			{
				retval = new int[ary.Length + 1];
				Array.Copy (ary, retval, ary.Length);
			}
    
			return retval;
		}

		
		/// <summary>
		/// Returns the group as the hex string used by the device.
		/// </summary>
		public override string ToString()
		{
			StringBuilder returnString = new StringBuilder();

			char[] aToChar;

			int j;
			int counter = 1;
			int k;
			int tempVal;

			for(j=0; j < _faxBFIMaxGroupStrLen; j++)
			{
				// Each hex character holds the next 4 possible entries.
				if (counter <= _faxBFIMaxPhBkEntries)
				{
					tempVal = 0;

					for (k = 1; k <= 4; k++)
					{
						if (IsEntryInGroup(counter))
						{
							// Because of the Swap, this math MUST add the following
							// 2^3,2^2,2^1,2^0
							tempVal = (int) (tempVal + Math.Pow(2, 4-k));
						} 

						counter++;
					}

					// tempVal is 0 to 15, so "X" yields exactly one upper-case hex digit, keeping
					// the output at 100 characters.
					aToChar = tempVal.ToString("X").ToCharArray();
				}
				else
				{
					// No entries are left to be written, so place a zero.
					aToChar = "0".ToCharArray();
				}

				returnString.Append(aToChar);
					
			}	// end for

			return returnString.ToString();
		}


		//
		// Utility methods
		//
		private int ByteNum(int index)
		{
			int retVal = 0;

			if ((index > 0) && (index <= _numStorageBits))
			{
				// Calculate which byte this is stored in...
				retVal = (index - 1)/8;
			}
			
			return retVal;
    	}
    
		/// <summary>
		/// Bit within the byte: index 1 gives 0x01, index 8 gives 0x80, and index 9 wraps back to
		/// 0x01.
		/// </summary>
		private byte BitMask(int index)
		{
			return (byte)(1 << ((index - 1) % 8));
    	}
    	
		/// <summary>
		/// Because there is a bug in the MFP code, the values coming out of this array do not
		/// match the values going in to this array...
		/// The bit input to the first index is the last bit read out, the last index input is the 
		/// first bit read out.
		/// This mirrors the bit order of the passed in byte value.
		/// </summary>
		private int BitSwap(int theValue)
		{
			int returnValue = theValue;

			if ((theValue == 0) || (theValue == 255))
			{
				return returnValue;
			}
			
			// Otherwise, really they are swapped so set the value to 0 to start
			returnValue = 0;

			int bitValueOutput = 0;	// mirrors the bitvalues
			int bitValueInput = 0;	// the actual bit value

			// Assume for the moment, the value is from 1-255..
			// go thru each bit position...
			for (int j = 0; j < 8; j++)
			{
				bitValueInput = 1 << j;

				// if it was an on bit..., Then on the output, we need to place it at the mirrored position...
				// i.e, on the input, it will be set starting at 1, but on the output it needs to be set
				// starting at 2 to the power of 7
				if ((bitValueInput & theValue) > 0)
				{
					bitValueOutput = (int) Math.Pow(2, (7-j));
					returnValue += bitValueOutput;
				}
			}

			return returnValue;
		}


	}
}
