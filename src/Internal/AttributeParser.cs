using System;

namespace ChartDirector.Internal
{
	// A simple name value parser for "name=value,name=value . . ."
	internal class AttributeParser
	{
		private String source;
		private String currentKey, currentValue;
		private int position;

		internal AttributeParser(String text)
		{
			source=text;
			position=0;
		}

		//
		// Look for the next name=value pair. If there are no more, return false. Otherwise set 
		// results in Key() and Value() and return true.		
		//
		internal bool ReadPair()
		{
			if(position >= source.Length)
				return false;

			int end=source.IndexOf(',',position);
			if(-1 == end)
				end=source.Length;

			int equals=source.IndexOf('=',position);
			// An '=' found past the next comma belongs to a later pair, so this pair is a bare key
			// with an empty value; "a=1,b" gives ("a","1") then ("b","").
			if((-1 == equals) || (equals >= end))
			{
				currentKey=source.Substring(position,end-position);
				currentValue="";
			} 
			else
			{
				currentKey=source.Substring(position,equals-position);
				currentValue=source.Substring(equals+1,end-(equals+1));
			}

			// Skips the comma; after the last pair this passes Length, so the next call returns
			// false.
			position=end+1;
			return true;
		}

		//
		// Get characters up to the character given, and advance the parse pointer.
		//
		internal String ReadUntil(char delimiter) 
		{
			if(position >= source.Length)
				return "";

			int end=source.IndexOf(delimiter,position);
			if(-1 == end)
				end=source.Length;

			String result=source.Substring(position,end-position);
			position=end; 
			ReadPair();
			return result;
		}

		internal String Key() { return currentKey; }
		internal String Value() { return currentValue; }
	}
}
