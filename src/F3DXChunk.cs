/*
 * Builds an element tree in memory and writes it as tagged text, one line per tag, through
 * Utils.writeLineToStream. attr holds names and values in alternating entries. write recurses into
 * each child with l one higher, which adds one more leading tab per level.
 */
using System.Collections.Generic;
using System.IO;

public class F3DXChunk {
	
	public string					name="";
	public string					text="";
	public List<object>				attr=new List<object>();
	public List<F3DXChunk>			nodes=new List<F3DXChunk>();
	
	public F3DXChunk(string chunckName) {
		name=chunckName;
	}
	
	public void addAtribute(string name,string value) {
		attr.Add(name);
		attr.Add(value);
	}
	
	public F3DXChunk addNode(F3DXChunk node) {
		nodes.Add(node);
		return node;
	}
	
	public F3DXChunk addNodeAt(F3DXChunk node,int index) {
		nodes.Insert(index,node);
		return node;
	}

	
	public void write(StreamWriter stream,int l=0)
	{	
		string attrs = "";
		string spaces = "";
		
		for(int i=0;i<l;i++) {
			 spaces+='\t';
		}
		
		for(int ai=0;ai<attr.Count;ai+=2)
		{
			attrs+=" "+attr[ai]+"=\""+attr[ai+1]+"\"";
		}
		
		// An element with children writes no text. Without children, empty text gives a
		// self-closing tag such as <a x="1"/>.
		if(nodes.Count >0) {
			string str = string.Format("{0}<{1}{2}>",spaces,name,attrs);
			Utils.writeLineToStream(str,stream);
			
			for(int ni=0;ni<nodes.Count;ni++)
			{
				nodes[ni].write(stream,l+1);
			}
			
			str = string.Format("{0}</{1}>",spaces,name);
			Utils.writeLineToStream(str,stream);
		} else {
			if(text!="") {
				Utils.writeLineToStream(string.Format("{0}<{1}{2}>{3}</{4}>",spaces,name,attrs,text,name),stream);
			} else {
				Utils.writeLineToStream(string.Format("{0}<{1}{2}/>",spaces,name,attrs),stream);
			}
		}						
	}
}
