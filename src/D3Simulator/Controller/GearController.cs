/*
 * Keeps a list of Gear objects, each tagged with a slot name and holding typed D3Attribute
 * entries, and sums, edits, displays and persists their attributes. Attribute types are stored as
 * four-letter codes: SaveAttributeType converts a display text to its code, and GetAttributeType
 * converts back. SaveAttributes and ModifyAttributes change the list and clear the IsSaved flag.
 * SavetoFile and LoadfromFile pick a .d3cs file through a dialog, record its path in
 * Global.GearPath, and write or parse one line per gear, the parsing done by LoadfromPath.
 */
using System;
using D3Simulator.Model;
using System.Windows.Forms;
using System.Collections;
using System.IO;



namespace D3Simulator.Controller
{
    public class GearController
    {
        /// <summary>
        /// Gear entries in insertion order; GearIndex returns the last one whose slot name matches.
        /// </summary>
        private ArrayList Gears;

        /// <summary>
        /// False after any change since the last save or load; LoadfromFile checks it to ask before
        /// replacing unsaved gear.
        /// </summary>
        private bool IsSaved;

        public GearController()
        {
            Gears = new ArrayList();
            IsSaved = true;
        }
        /// <summary>
        /// 堆叠相同的属性
        /// </summary>
        /// <param name="AttributeType">属性的文字</param>
        public double  StackAttributes(String AttributeType)
        {
            double result = 0;

            // Adds at most one matching attribute per gear, the first one found, because of the
            // break below. The text is converted to its code on each comparison; an unknown text
            // maps to null and matches only attributes whose type is null.
            foreach (Gear gear in Gears)
            {
                foreach (D3Attribute attr in gear.Attributes)
                {
                    if (attr.Type == SaveAttributeType(AttributeType))
                    {
                        result += attr.Data;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Maps a display text from Global to its four-letter stored code; a text that matches none
        /// of the 16 entries returns null.
        /// </summary>
        public static string SaveAttributeType(String GearTypeTEXT)
        {
            String type = null;
            if (GearTypeTEXT == Global.TEXT_DEX)
                type = "DEXI";
            else if (GearTypeTEXT == Global.TEXT_CRI)
                type = "CRIT";
            else if (GearTypeTEXT == Global.TEXT_CHD)
                type = "CHDM";
            else if (GearTypeTEXT == Global.TEXT_IAS)
                type = "IASI";
            else if (GearTypeTEXT == Global.TEXT_DMG_MIN)
                type = "MINI";
            else if (GearTypeTEXT == Global.TEXT_DMG_MAX)
                type = "MAXI";
            else if (GearTypeTEXT == Global.TEXT_MAIN_WEAPON_DMG_MIN)
                type = "MINW";
            else if (GearTypeTEXT == Global.TEXT_MAIN_WEAPON_DMG_MAX)
                type = "MAXW";
            else if (GearTypeTEXT == Global.TEXT_OFF_WEAPON_DMG_MIN)
                type = "MINO";
            else if (GearTypeTEXT == Global.TEXT_OFF_WEAPON_DMG_MAX)
                type = "MAXO";
            else if (GearTypeTEXT == Global.TEXT_SPD_BONUS_MAIN)
                type = "IASM";
            else if (GearTypeTEXT == Global.TEXT_SPD_BONUS_OFF)
                type = "IASO";
            else if (GearTypeTEXT == Global.TEXT_WEAPON_SPD_MAIN)
                type = "SPDM";
            else if (GearTypeTEXT == Global.TEXT_WEAPON_SPD_OFF)
                type = "SPDO";
            else if (GearTypeTEXT == Global.TEXT_WEAPON_TYPE)
                type = "WEAP";
            else if (GearTypeTEXT == Global.TEXT_OFF_WEAPON_TYPE)
                type = "WEPO";


            return type;

        }

        /// <summary>
        /// Inverse of SaveAttributeType over the same 16 codes. An unknown code returns null, which
        /// AttributesInfo concatenates as an empty type name.
        /// </summary>
        public static string GetAttributeType(String GearCode)
        {
            String type = null;
            switch(GearCode)
            {
                case "DEXI" : type = Global.TEXT_DEX;  break;
                case "CRIT" : type = Global.TEXT_CRI; break;
                case "CHDM" : type = Global.TEXT_CHD; break;
                case "IASI" : type = Global.TEXT_IAS; break;
                case "MINI": type = Global.TEXT_DMG_MIN; break;
                case "MAXI": type = Global.TEXT_DMG_MAX; break;
                case "MINW" : type = Global.TEXT_MAIN_WEAPON_DMG_MIN; break;
                case "MAXW" : type = Global.TEXT_MAIN_WEAPON_DMG_MAX; break;
                case "MINO" : type = Global.TEXT_OFF_WEAPON_DMG_MIN; break;
                case "MAXO" : type = Global.TEXT_OFF_WEAPON_DMG_MAX; break;
                case "IASM": type = Global.TEXT_SPD_BONUS_MAIN; break;
                case "IASO": type = Global.TEXT_SPD_BONUS_OFF; break;
                case "SPDM": type = Global.TEXT_WEAPON_SPD_MAIN; break;
                case "SPDO": type = Global.TEXT_WEAPON_SPD_OFF; break;
                case "WEAP": type = Global.TEXT_WEAPON_TYPE; break;
                case "WEPO": type = Global.TEXT_OFF_WEAPON_TYPE; break;


            }
            return type;

        }
        /// <summary>
        /// 添加属性
        /// </summary>
        public void SaveAttributes(String GearType, String AttributesType, double data)
        {
            // Creates the gear on first use. If AddAttribute rejects its first attribute, the new
            // gear is discarded and the saved flag is left unchanged.
            int Index = GearIndex(GearType);
            Gear gear;
            if (Index<0)
            {
                gear = new Gear(GearType);
              
                if (!gear.AddAttribute(AttributesType, data))
                {
                    return ;
                }
                Gears.Add(gear);
                IsSaved = false;
                return;
            }



            gear = (Gear)Gears[Index];
            // When AddAttribute rejects the value on an existing gear, every attribute whose
            // stored code equals AttributesType is overwritten with data. AttributesType must
            // therefore be given in the same code form that Type holds.
            if (!gear.AddAttribute(AttributesType, data))
            {
                
                for( int i = 0 ; i < gear.Attributes.Count; i++)
                {
                    D3Attribute attr = (D3Attribute)gear.Attributes[i];
                    if (attr.Type == AttributesType)
                        ModifyAttributes(GearType, i, data, false);
                }
            }
            // Set even when nothing was added or overwritten.
            IsSaved = false;

        }
        /// <summary>
        /// 修改属性
        /// </summary>
        public void ModifyAttributes(String GearType, int index, double data, bool Isdelete)
        {
            // A slot that has no gear is ignored without notice; index and Isdelete are passed
            // unchecked to Gear.ModifyAttribute.
            int GearIndex = this.GearIndex(GearType);
            if (GearIndex < 0)
                return;

            Gear gear = (Gear)Gears[GearIndex];

       
           
            gear.ModifyAttribute(index,data, Isdelete);
            IsSaved = false;
        }

        /// <summary>
        /// 查找gear在ArrayList中的位置
        /// </summary>
        public int GearIndex(String GearType)
        {
            int i;
            // Scans from the end, so the most recently added match wins. With no match, the loop
            // runs past 0 and returns -1; e.g. three gears and no match step i through 2, 1 and 0
            // to -1.
            for (i = Gears.Count-1; i >=0; i--)
            {
                Gear gear = (Gear)Gears[i];
                if (gear.Geartype == GearType)
                {
                    break;
                }
            }
            return i;
        }
        /// <summary>
        /// 新开一个ArrayList观察属性
        /// </summary>
        public ArrayList AttributesInfo(String GearType)
        {
            ArrayList result = new ArrayList();
            // An empty list and a missing slot give different one-line messages, so callers always
            // get at least one entry.
            if( Gears.Count == 0)
            {
                result.Add("Slot " + GearType + " Is Not Imported Yet.");
                return result;
            }
            String temp;
            int GearIndex = this.GearIndex(GearType);
            if (GearIndex < 0)
            {
                result.Add("Not Import Yet.");
            
                return result;
            }

            Gear gear = (Gear)Gears[GearIndex];
            foreach (D3Attribute attr in gear.Attributes)
            {
                String type = GetAttributeType(attr.Type);
                // Weapon types are stored as numbers and shown as the name at that index in the
                // Global array, truncated to int. Speeds print as "Type: value", main-weapon
                // damage uses TEXT_FORMAT, and every other attribute prints as "+value Type".
                if (type == Global.TEXT_WEAPON_TYPE )
                {      
                    temp = type + ": ";
                    temp += Global.ARRAY_WEAPON_TYPE[(int)attr.Data];
                }
                else if (type == Global.TEXT_OFF_WEAPON_TYPE)
                {
                    temp = type + ": ";
                    temp += Global.ARRAY_OFF_WEAPON_TYPE[(int)attr.Data];
                }
                else if (type == Global.TEXT_WEAPON_SPD_MAIN|| type == Global.TEXT_WEAPON_SPD_OFF)
                {
                    temp = type + ": ";
                    temp += attr.Data.ToString();
                }
                else if (type == Global.TEXT_MAIN_WEAPON_DMG_MAX || type == Global.TEXT_MAIN_WEAPON_DMG_MIN)
                {
                  temp =   "+" + attr.Data.ToString(Global.TEXT_FORMAT)   + " " + type;
                }
                else
                    temp = "+" + attr.Data.ToString() + " " + type;
              
                result.Add(temp);
            }

            return result;
          
        }

        public D3Attribute GetAttribute(String GearType, int index)
        {
            // Expects the slot to exist: a missing slot makes GearIndex return -1, and the
            // ArrayList index access then throws ArgumentOutOfRangeException.
            Gear gear = (Gear)Gears[ GearIndex(GearType) ];

          return  (D3Attribute) gear.Attributes[index];
        }

        /// <summary>
        /// 保存至文件
        /// </summary>
        public void  SavetoFile()
        {
            // With no gear, nothing is written and no dialog appears.
            if (Gears.Count == 0) return;
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = " d3cs files(*.d3cs)|*.d3cs";
            dialog.FilterIndex = 2;
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                String path = dialog.FileName.ToString();

                // Recorded before writing, so CharacterController.SaveDataToFile persists it under
                // the grf tag.
                Model.Global.GearPath = path;

                FileStream GearFile = new FileStream(path, FileMode.Create);
                StreamWriter Gearstream = new StreamWriter(GearFile);

                String data = "";
                // Each gear becomes one line: the slot name, with a '*' after it and after every
                // "CODE value" pair, e.g. X*DEXI 100*CRIT 5*. LoadfromPath relies on the trailing
                // '*' to find where each value ends.
                foreach(Gear gear in Gears)
                {
                    data += gear.Geartype + "*";
                    foreach( D3Attribute attr in gear.Attributes)
                    {
                        data += attr.Type + " ";
                        data += attr.Data + "*";
                    }
                    data += "\r\n";
                }

                Gearstream.Write(data);
                Gearstream.Flush();
                Gearstream.Close();
                GearFile.Close();

                // Only a confirmed dialog marks the gear as saved.
                IsSaved = true;
                
            }
        }
         /// <summary>
         /// 读取保存的属性文件
         /// </summary>
        public void LoadfromFile()
        {
            if (!IsSaved)
            {
                // Answering No keeps the current gear and the unsaved flag.
                if (MessageBox.Show("Gears are not saved yet, are you sure to" +
                    "load a new set of Gears?", "Load Gears", MessageBoxButtons.YesNo) == DialogResult.No)
                { return; }
                
            }
            // Reset before the dialog opens, so it stays true even if the dialog is then
            // cancelled.
            IsSaved = true;

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = " d3cs files(*.d3cs)|*.d3cs";
            dialog.FilterIndex = 2;
            dialog.RestoreDirectory = true;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                String path = dialog.FileName.ToString();

                Model.Global.GearPath = path;

                LoadfromPath(path);

            }
        }

        public void LoadfromPath(String path )
        {
            // Parses the line format that SavetoFile writes and replaces the whole list; the saved
            // flag is not touched here.
            StreamReader sr = new StreamReader(path);

            String line = "";
            ArrayList arr = new ArrayList();
            while (line != null)
            {
                line = sr.ReadLine();
                if (line != null && !line.Equals(""))
                    arr.Add(line);
            }

            sr.Close();

            // An empty file returns before Gears.Clear, so the current gear is kept.
            if (arr.Count == 0 || String.IsNullOrEmpty(((String)arr[0])))
                return;
            Gears.Clear();
            foreach (String line2 in arr)
            {
                String GearTypeText = "";
                int index = 0;
                // A line without '*', or an attribute missing its separator, runs the index past
                // the end of the string, which throws IndexOutOfRangeException; it is not caught
                // here.
                while (line2[index] != '*')
                {
                    GearTypeText += line2[index];
                    index++;
                }
                index++;
                Gear gear = new Gear(GearTypeText);
                ArrayList attributes = new ArrayList();
                while (index < line2.Length)
                {
                    String AttributeTypeText = "";
                    while (line2[index] != ' ')
                    {
                        AttributeTypeText += line2[index];
                        index++;
                    }
                    index++;
                    String AttributeDataText = "";
                    while (line2[index] != '*')
                    {
                        AttributeDataText += line2[index];
                        index++;
                    }
                    index++;
                    // Values are parsed with the current culture, matching how SavetoFile
                    // formatted them; the result of AddAttribute is ignored.
                    gear.AddAttribute(AttributeTypeText, Convert.ToDouble(AttributeDataText));


                }
                Gears.Add(gear);
            }
        }

    }
}
