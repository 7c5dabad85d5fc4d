/*
 * Parses a query-string-like macro into name and value pairs held as List objects.
 */
using System;
using System.Collections;
using wellavio.Util;

namespace wellavio.UI
{
	public abstract class ParamCreator
	{
		/// <summary>
		/// Without a '?' the index is -1 and the +1 makes it 0, so the whole string is parsed. For
		/// example, "x?a=1&amp;b" gives (a, "1") and (b, null).
		/// </summary>
		static public List[] Create(string vMacro){
			return getParaArray(vMacro.Substring(vMacro.IndexOf("?")+1));
		}

		static public List[] getParaArray(String paras)
		{
			//?a=234567889&jfoisdjf&sa=3232323
			if(paras.Equals("")) return new List[0];
			ArrayList list = new ArrayList();
			int startIndex=0;
			int index = 0;
			String v;
			// The final segment is always added, so "a=1&" also yields an entry with an empty name
			// and a null value.
			while(paras.IndexOf("&",startIndex)>=0){
				index = paras.IndexOf("&",startIndex);
				v=paras.Substring(startIndex,index-startIndex);
				list.Add(v);
				startIndex=index+1;
			}
			list.Add(paras.Substring(startIndex));
			
			List[] para = new List[list.Count]; 
			
			String paraName;
			String paraValue;
			for(startIndex=0;startIndex<list.Count;startIndex++){
				index = ((String)list[startIndex]).IndexOf("=");
				if(index<0){
					paraName = (String)list[startIndex];
					para[startIndex]=new List(paraName,null); 
					continue;
				}
				// Splits at the first '=', so "a=b=c" gives name a and value "b=c".
				paraName=((String)list[startIndex]).Substring(0,index); 
				paraValue=((String)list[startIndex]).Substring(index+1);
				para[startIndex]=new List(paraName,paraValue); 
			}
			return para;
		}
	}
}
