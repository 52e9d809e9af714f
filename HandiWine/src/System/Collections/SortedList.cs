/*
 * Keeps values in key order using two parallel lists, one of keys and one of values, which every
 * insert and removal changes at the same position so an index means the same entry in both. The
 * first Add fixes the key kind for the life of the object: strings, or numbers where ints and
 * doubles mix. Clear does not undo that choice. Adds place each key by binary search, while string
 * lookups scan from the front. The object is its own enumerator, so GetEnumerator rewinds one
 * shared cursor that Key, Value, Entry and Current all read.
 */
namespace System.Collections
{
	using System;
	using System.Collections;


    /// <summary>
    /// Summary description for SortedList.
    /// </summary>
    public class SortedList : IDictionaryEnumerator
    {
        /// <summary>
        /// Enumeration cursor: -1 means before the first entry, and any value outside 0 to Count-1
        /// makes Key and Value return null.
        /// </summary>
        private int iEnumeratorCurrent = -1;
        /// <summary>
        /// Stays 0 until the first Add, then becomes 1 for string keys or 2 for numeric keys; an
        /// Add of the other kind throws.
        /// </summary>
        private int iKeyType = 0;

        /// <summary>
        /// Keys in ascending order; oValues[i] is the value stored for oIndex[i].
        /// </summary>
        internal ArrayList oIndex ;
        internal ArrayList oValues;
    #region SortedList()
/// <summary>
/// Constructor
/// </summary>
public SortedList()
  {
        oIndex = new ArrayList ();
        oValues = new ArrayList ();
  }
  #endregion
    #region public void Add ( string sKey , object oItem )
/// <summary>
/// Binary search finds the insertion point that keeps oIndex sorted. For keys "b","d","f" and new
/// key "e": iPos 1 finds "d" below "e", so iStart becomes 2; iPos 2 finds "f" above "e", so iEnd
/// becomes 2, and "e" goes in at index 2. A duplicate key is allowed and lands just after the equal
/// key the search hit.
/// </summary>
public void Add ( string sKey , object oItem )
  {
    int iStart = 0;
    int iEnd = oIndex.Count ;
    int iPos = 0;

    if( iKeyType == 0 || iKeyType == 1 )
    {
        iKeyType = 1;
        while ( iStart != iEnd )
        {
            iPos = iStart + (( iEnd - iStart ) / 2 );

            String sValue = (string)oIndex[iPos] ;
            int iResult = sValue.CompareTo( sKey ) ;

            if( iResult == 0)
            {	// found match
                iEnd = iStart = iPos + 1 ;
            }
            else if ( iResult < 0 )
            {	// go to top half of range
                iStart = iPos + 1 ;
            }
            else
            {	// go to bottom half of range
                iEnd = iPos ;
            }
        }

        // Both lists take the insert at the same index so the key-value pairing stays aligned.
        oIndex.Insert( iStart , sKey );
        oValues.Insert( iStart , oItem );
    }
    else
    {
        throw new Exception("Invalid Key Type");
    }
  }
  #endregion
    #region public void Add ( double dKey , object oItem )
public void Add ( double dKey , object oItem )
  {
    int iStart = 0;
    int iEnd = oIndex.Count ;
    int iPos = 0;

    if( iKeyType == 0 || iKeyType == 2 )
    {
        iKeyType = 2;
        while ( iStart != iEnd )
        {
            iPos = iStart + (( iEnd - iStart ) / 2 );

            double dValue = Convert.ToDouble( oIndex[iPos] ) ;
            int iResult = dValue.CompareTo( dKey ) ;

            if( iResult == 0)
            {	// found match
                iEnd = iStart = iPos + 1 ;
            }
            else if ( iResult < 0 )
            {	// go to top half of range
                iStart = iPos + 1 ;
            }
            else
            {	// go to bottom half of range
                iEnd = iPos ;
            }
        }

        oIndex.Insert( iStart , dKey );
        oValues.Insert( iStart , oItem );
    }
    else
    {
        throw new Exception("Invalid Key Type");
    }
  }
  #endregion
    #region public void Add ( int iKey , object oItem )
/// <summary>
/// Shares key code 2 with the double Add; the key is stored as a boxed int.
/// </summary>
public void Add ( int iKey , object oItem )
  {
    int iStart = 0;
    int iEnd = oIndex.Count ;
    int iPos = 0;

    if( iKeyType == 0 || iKeyType == 2 )
    {
        iKeyType = 2;
        while ( iStart != iEnd )
        {
            iPos = iStart + (( iEnd - iStart ) / 2 );

            // Keys of type code 2 may be int or double, so they are compared as double.
            double dValue = Convert.ToDouble( oIndex[iPos] ) ;
            int iResult = dValue.CompareTo( iKey ) ;

            if( iResult == 0)
            {	// found match
                iEnd = iStart = iPos + 1 ;
            }
            else if ( iResult < 0 )
            {	// go to top half of range
                iStart = iPos + 1 ;
            }
            else
            {	// go to bottom half of range
                iEnd = iPos ;
            }
        }

        oIndex.Insert( iStart , iKey );
        oValues.Insert( iStart , oItem );
    }
    else
    {
        throw new Exception("Invalid Key Type");
    }
  }
#endregion
    #region public bool ContainsKey ( string sKey )
/// <summary>
/// Goes through FindIndex, so it has the same linear cost and the same need for string keys.
/// </summary>
public bool ContainsKey ( string sKey )
{
        int i = FindIndex(sKey);
        if( i >= 0 )
        {
            return true;
        }
        return false;
    }
    #endregion
 #region public object GetByIndex( int iIndex )
 /// <summary>
 /// Has no range check of its own; an index outside 0 to Count-1 throws from ArrayList.
 /// </summary>
 public object GetByIndex( int iIndex )
 {
    return oValues[iIndex] ;
 }
    #endregion
 #region public void Clear()
  public void Clear()
  {
        oIndex.Clear () ;
        oValues.Clear();
  }
  #endregion
    #region public void Remove ( string sKey )
/// <summary>
/// Removes only the first entry equal to sKey, so later duplicates stay. An absent key does
/// nothing.
/// </summary>
public void Remove ( string sKey)
  {
    int i = FindIndex( sKey); 
    if( i >= 0 )
    {
        oIndex.RemoveAt(i);
        oValues.RemoveAt(i);
    }
  }
  #endregion

    #region public IDictionaryEnumerator GetEnumerator()
    /// <summary>
    /// Returns this object, not a new enumerator, so two loops at once move one cursor, and Reset
    /// from either affects both.
    /// </summary>
    public IDictionaryEnumerator GetEnumerator()
    {
        Reset();
        return this;
    }
    #endregion

    #region public object this [string key]
    /// <summary>
    /// Reads return null for an absent key. Writes to an absent key are ignored rather than adding
    /// an entry, so new keys must go through Add. With duplicates, both read and write act on the
    /// first match.
    /// </summary>
    public object this[string sKey]
    {
        get
        {

            int iIndex = FindIndex( sKey ) ;
            if( iIndex >= 0 )
            {
                return GetByIndex( iIndex );
            }
            return null;
        }
        set
        {
            int iIndex = FindIndex( sKey ) ;
            if( iIndex >= 0 )
            {
                oValues[iIndex] = value ;
            }
        }
    }
    #endregion

    #region public int Count
    public int Count
    {
        get
        {
            return oIndex.Count ;
        } 
    }

    /// <summary>
    /// Exposes the internal value list itself, so changes made through it alter this collection and
    /// its pairing with oIndex.
    /// </summary>
    public ArrayList Values
    {
        get
        {
            return oValues ;
        }
    }
    #endregion

    #region private int FindIndex(string sKey)
    /// <summary>
    /// Linear scan that casts each stored key to string, so it expects a list built with string
    /// Adds. It returns the index of the first equal key, or -1.
    /// </summary>
    private int FindIndex(string sKey)
    {
        for (int i = 0; i < oIndex.Count; i++)
        {
            string sValue = (String) oIndex[i];
            if (sValue.Equals(sKey))
            {                
				return i;
            }
        }

        return -1;

    }
    #endregion


    #region IDictionaryEnumerator
    #region Key Property
    public object Key
    {
        get
        {
            if (iEnumeratorCurrent >= 0 && iEnumeratorCurrent < oIndex.Count)
            {
                return oIndex[iEnumeratorCurrent] ;
            }
            return null;
        }
    }
    #endregion
    #region Value Property
    public object Value
    {
        get
        {
            if (iEnumeratorCurrent >= 0 && iEnumeratorCurrent < oIndex.Count )
            {
                return this.oValues[iEnumeratorCurrent];
            }
            return null;
        }
    }
    #endregion
    #region Entry Property
    /// <summary>
    /// Built from Key and Value, so outside the cursor range it holds two nulls.
    /// </summary>
    public DictionaryEntry Entry
    {
        get
        {
            return new DictionaryEntry(this.Key , this.Value);
        }
    }
    #endregion
    #region Reset Method
    public void Reset()
    {
        this.iEnumeratorCurrent = -1;
    }
    #endregion
    #region Current Property
    /// <summary>
    /// Returns the value alone, not a DictionaryEntry.
    /// </summary>
    public object Current
    {
        get
        {
            return Value;
        }
    }
#endregion
    #region MoveNext Method
    /// <summary>
    /// Advances before testing, so the first call after Reset moves from -1 to 0 and returns true
    /// only when the list has an entry. Past the end it keeps returning false while the cursor
    /// keeps rising.
    /// </summary>
    public bool MoveNext()
    {
        bool bResult = false;

        iEnumeratorCurrent+=1;
        if (iEnumeratorCurrent >= 0 && iEnumeratorCurrent < oIndex.Count  )
        {
            bResult = true;
        }       
        return bResult;
    }
    #endregion
    #endregion
    }
}
