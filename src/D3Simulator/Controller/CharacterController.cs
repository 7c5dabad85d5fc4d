/*
 * Holds one character's stat sheet in a CharacterData object and turns it into display strings and
 * damage-per-second figures. Callers fill it through one of the LoadCharacterData overloads or
 * through LoadDataFromFile, which parses the tagged text file that SaveDataToFile writes under the
 * local application data folder; the two methods rely on the same fixed line order.
 * LoadFromController reads single fields back as text by key. The calculation methods choose a
 * two-hand or dual-wield formula by whether OffDps is zero. Several of them rewrite MainSpeed with
 * a rounded value before computing, so the stored speed can change on each call.
 */
using System;
using System.Linq;
using D3Simulator.Model;
using System.IO;
using System.Collections;

namespace D3Simulator.Controller
{
    public class CharacterController
    {
        //角色数据
        private CharacterData CharacterData;

        private Global global;

        /// <summary>
        /// 初始化
        /// </summary>
        public CharacterController()
        {
            CharacterData = new CharacterData();
            this.global = new Global();
        }

        /// <summary>
        /// Copies form values into CharacterData: boolSS, boolAR and boolSA go to FullCri, Archery
        /// and SteadyAim, and weapontype is stored as its decimal string, e.g. 2 becomes "2". The
        /// language setting is written to the static Global rather than to the character record.
        /// </summary>
        public void LoadCharacterData(double Maindps, double MainSpeed, double MainIAS, double OffDps, double OffSpeed, double OffIAS, double DEX, double Cri, double Chd, double IAS, double MinDmg, double MaxDmg, bool boolSA, bool boolAR, bool boolSS, int weapontype, int local)
        {
           
            this.CharacterData.Maindps = Maindps;
            this.CharacterData.MainSpeed = MainSpeed;
            this.CharacterData.MainIAS = MainIAS;
            this.CharacterData.OffDps = OffDps;
            this.CharacterData.OffSpeed = OffSpeed;
            this.CharacterData.OffIAS = OffIAS;
            this.CharacterData.DEX = DEX;
            this.CharacterData.Cri = Cri;
            this.CharacterData.Chd = Chd;
            this.CharacterData.IAS = IAS;
            this.CharacterData.MinDmg = MinDmg;
            this.CharacterData.MaxDmg = MaxDmg;
            this.CharacterData.FullCri = boolSS;
            this.CharacterData.Archery = boolAR;
            this.CharacterData.SteadyAim = boolSA;
            this.CharacterData.WeaponType = weapontype.ToString();
            // The switch below always replaces this raw string: 0 selects the Chinese text, 1 the
            // English text, and any other number the switch text.
            Model.Global.CurrentLocal = local.ToString();

            switch (local)
            {
                case 0:Model.Global.CurrentLocal = Model.Global.TEXT_LOCAL_CHN;break;
                case 1:Model.Global.CurrentLocal = Model.Global.TEXT_LOCAL_ENG;break;
                default: Model.Global.CurrentLocal = Model.Global.TEXT_LOCAL_SWITCH; break;
            }
             

        }

        /// <summary>
        /// Same as the overload above, but also sets PreciousWeaponDps, which the shorter overload
        /// leaves as it was.
        /// </summary>
        public void LoadCharacterData(double preciousWeaponDps,double Maindps, double MainSpeed, double MainIAS, double OffDps, double OffSpeed, double OffIAS, double DEX, double Cri, double Chd, double IAS, double MinDmg, double MaxDmg, bool boolSA, bool boolAR, bool boolSS, int weapontype, int local)
        {
            this.CharacterData.PreciousWeaponDps = preciousWeaponDps;
            this.CharacterData.Maindps = Maindps;
            this.CharacterData.MainSpeed = MainSpeed;
            this.CharacterData.MainIAS = MainIAS;
            this.CharacterData.OffDps = OffDps;
            this.CharacterData.OffSpeed = OffSpeed;
            this.CharacterData.OffIAS = OffIAS;
            this.CharacterData.DEX = DEX;
            this.CharacterData.Cri = Cri;
            this.CharacterData.Chd = Chd;
            this.CharacterData.IAS = IAS;
            this.CharacterData.MinDmg = MinDmg;
            this.CharacterData.MaxDmg = MaxDmg;
            this.CharacterData.FullCri = boolSS;
            this.CharacterData.Archery = boolAR;
            this.CharacterData.SteadyAim = boolSA;
            this.CharacterData.WeaponType = weapontype.ToString();
            Model.Global.CurrentLocal = local.ToString();

            switch (local)
            {
                case 0: Model.Global.CurrentLocal = Model.Global.TEXT_LOCAL_CHN; break;
                case 1: Model.Global.CurrentLocal = Model.Global.TEXT_LOCAL_ENG; break;
                default: Model.Global.CurrentLocal = Model.Global.TEXT_LOCAL_SWITCH; break;
            }


        }
 

        /// <summary>
        /// 从Controller取值
        /// </summary>
        public string LoadFromController(string type)
        {
            // Keys are matched exactly and in lower case; an unknown key falls through to the null
            // return below.
            switch (type)
            {
                case "maindps":
                    return CharacterData.Maindps.ToString(Global.TEXT_FORMAT);
                case "mainspeed":
                    return CharacterData.MainSpeed.ToString(Global.TEXT_FORMAT);
                case "mainias":
                    return CharacterData.MainIAS.ToString();
                case "offdps":
                    return CharacterData.OffDps.ToString(Global.TEXT_FORMAT);
                case "offspeed":
                    return CharacterData.OffSpeed.ToString(Global.TEXT_FORMAT);
                case "offias":
                    return CharacterData.OffIAS.ToString();
                case "dex":
                    return CharacterData.DEX.ToString();
                case "cri":
                    // Crit chance alone uses a fixed one-decimal pattern, e.g. 7.26 becomes "7.3";
                    // other fields use TEXT_FORMAT or default double formatting.
                    return CharacterData.Cri.ToString("#0.0");
                case "chd":
                    return CharacterData.Chd.ToString();
                case "ias":
                    return CharacterData.IAS.ToString();
                case "mindmg":
                    return CharacterData.MinDmg.ToString();
                case "maxdmg":
                    return CharacterData.MaxDmg.ToString();
                case "steadyaim":
                    // Flags are returned as "1" or "0", the same encoding that SaveDataToFile
                    // writes.
                    return Convert.ToInt32(CharacterData.SteadyAim).ToString();
                case "archery":
                    return Convert.ToInt32(CharacterData.Archery).ToString();
                case "snipershoot":
                    return Convert.ToInt32(CharacterData.FullCri).ToString();
                case "weapontype":
                    return CharacterData.WeaponType;
                case "local":
                    return Model.Global.CurrentLocal;
                
            }

            return null;

        }

        /// <summary>
        /// Restores fields from the file that SaveDataToFile writes. Every line is read and blank
        /// lines are dropped. Each value is taken from character 5 onward, skipping a three-letter
        /// tag, the colon and the space, e.g. "Dps: 812.4" yields "812.4". Values are matched by
        /// position, not by tag.
        /// </summary>
        public void LoadDataFromFile()
        {
            // Any exception, such as a missing file or an unparsable number, is caught and
            // ignored, so a failed load keeps whatever fields were already set before the failure.
            try
            {
                string Address = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // The folder and the file name are joined by plain concatenation, so any separator
                // has to come from Global.FileName.
                string path = Address + Model.Global.FileName;
                StreamReader sr = new StreamReader(path);

                string line = "";
                ArrayList arr = new ArrayList();
                while (line != null)
                {
                    line = sr.ReadLine();
                    if (line != null && !line.Equals(""))
                        arr.Add(line);
                }
                sr.Close();
                // With fewer than 15 non-empty lines, all fields are left untouched.
                if (arr.Count < 15)
                    return;
                this.CharacterData.Maindps = Convert.ToDouble(arr[0].ToString().Substring(5));
                this.CharacterData.MainSpeed = Convert.ToDouble(arr[1].ToString().Substring(5));
                this.CharacterData.OffDps = Convert.ToDouble(arr[2].ToString().Substring(5));
                this.CharacterData.OffSpeed = Convert.ToDouble(arr[3].ToString().Substring(5));

                this.CharacterData.DEX = Convert.ToDouble(arr[4].ToString().Substring(5));
                this.CharacterData.Cri = Convert.ToDouble(arr[5].ToString().Substring(5));
                this.CharacterData.Chd = Convert.ToDouble(arr[6].ToString().Substring(5));
                this.CharacterData.IAS = Convert.ToDouble(arr[7].ToString().Substring(5));
                this.CharacterData.MinDmg = Convert.ToDouble(arr[8].ToString().Substring(5));
                this.CharacterData.MaxDmg = Convert.ToDouble(arr[9].ToString().Substring(5));
                this.CharacterData.WeaponType = arr[10].ToString().Substring(5);
                // The language is read back as the stored text, not as the 0/1 number that
                // LoadCharacterData takes.
                Model.Global.CurrentLocal = arr[11].ToString().Substring(5);
                // Flags are stored as integers; any non-zero value becomes true.
                this.CharacterData.SteadyAim = Convert.ToBoolean(Convert.ToInt32(arr[12].ToString().Substring(5)));
                this.CharacterData.Archery = Convert.ToBoolean(Convert.ToInt32(arr[13].ToString().Substring(5)));
                this.CharacterData.FullCri = Convert.ToBoolean(Convert.ToInt32(arr[14].ToString().Substring(5)));
                // Indexes 15 to 17 hold the two IAS values and the gear path; if they are absent,
                // the catch ends the load and the fields set above are kept.
                this.CharacterData.MainIAS = Convert.ToDouble(arr[15].ToString().Substring(5));
                this.CharacterData.OffIAS = Convert.ToDouble(arr[16].ToString().Substring(5));
                Model.Global.GearPath = arr[17].ToString().Substring(5);

            }catch(Exception e)
            {

            }

        }

        /// <summary>
        /// Overwrites the settings file with 18 tagged lines in the order LoadDataFromFile reads
        /// them. Each tag plus separator is exactly five characters, so a new field must keep that
        /// width and sit at the same index on both sides.
        /// </summary>
        public void SaveDataToFile()
        {
            
            string Address = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string path = Address + Model.Global.FileName;

            // FileMode.Create truncates an existing file or creates a new one.
            FileStream fs =  new FileStream( path,FileMode.Create);

            StreamWriter sw = new StreamWriter(fs);
            string data = "Dps: " + CharacterData.Maindps + "\r\n"
                + "Spd: " + CharacterData.MainSpeed + "\r\n"
                + "oDp: " + CharacterData.OffDps + "\r\n"
                + "oSp: " + CharacterData.OffSpeed + "\r\n"
                + "Dex: " + CharacterData.DEX + "\r\n"
                + "cri: " + CharacterData.Cri + "\r\n"
                + "chd: " + CharacterData.Chd + "\r\n"
                + "ias: " + CharacterData.IAS + "\r\n"
                + "min: " + CharacterData.MinDmg + "\r\n"
                + "max: " + CharacterData.MaxDmg + "\r\n"
                + "typ: " + CharacterData.WeaponType + "\r\n"
                + "LOC: " + Model.Global.CurrentLocal + "\r\n"
                + "sta: " + Convert.ToInt32(CharacterData.SteadyAim) + "\r\n"
                + "arc: " + Convert.ToInt32(CharacterData.Archery) + "\r\n"
                + "shs: " + Convert.ToInt32(CharacterData.FullCri) + "\r\n"
                + "mis: " + CharacterData.MainIAS + "\r\n"
                + "ois: " + CharacterData.OffIAS + "\r\n"
                + "grf: " + Model.Global.GearPath + "\r\n";
               
            sw.Write(data);
        
            sw.Flush();
            sw.Close();
            fs.Close();
        }

        

        /// <summary>
        /// An off-hand DPS of exactly 0 counts as a two-hand setup; any other value, including a
        /// negative one, uses the dual-wield formula.
        /// </summary>
        public string CalculateDpsData()
        {
            if (CharacterData.OffDps == 0)
            {
               return  DoublehandDamagePerSec().ToString(Global.TEXT_FORMAT);
            }
            else
            {
               return DualDamagePersec().ToString(Global.TEXT_FORMAT);
            }
        }

        public string CalculateDexpersent()
        {
            
          // E.g. DEX 500 gives 6.
          return (CharacterData.DEX / 100 +1).ToString(Global.TEXT_FORMAT);
        }

        public string CalculateCripersent()
        {
            
            // Computes the crit multiplier 1 + Cri*Chd/10000, divides it by Chd and multiplies by
            // 100. Example: Cri 50 and Chd 200 give (1 + 1) / 200 * 100 = 1. A Chd of 0 yields
            // Infinity from the double division rather than an exception.
            return ((CharacterData.Cri * CharacterData.Chd / 10000 + 1) / CharacterData.Chd * 100).ToString(Global.TEXT_FORMAT);
        }

        public string CalculateChdpersent()
        {
           
            // Uses the same multiplier but divides by Cri instead: Cri 50 and Chd 200 give 2 / 50
            // * 100 = 4.
            return ((CharacterData.Cri * CharacterData.Chd / 10000 + 1 )/ CharacterData.Cri * 100).ToString(Global.TEXT_FORMAT);
        }

        public string CalculateIASpersent()
        {
           
            // Both speed bonuses are read as percentages here: IAS 20 and MainIAS 10 give 1.3.
            return (1 + CharacterData.IAS / 100 + CharacterData.MainIAS/100 ).ToString(Global.TEXT_FORMAT);
        }

        public string CalculateDmgpersent()
        {
            
          
            // Equals Maindps/100 plus the average bonus damage times MainSpeed/100. Example:
            // Maindps 1000, MainSpeed 1.2, Min 10 and Max 30 give (833.33 + 20) * 1.2 / 100 =
            // 10.24.
            return ((CharacterData.Maindps / CharacterData.MainSpeed + (CharacterData.MinDmg + CharacterData.MaxDmg) / 2)*CharacterData.MainSpeed / 100).ToString(Global.TEXT_FORMAT);
        }

        /// <summary>
        /// 双手武器(带有技能加成)
        /// </summary>
        public double DoublehandDamagePerSec()
        {
            // Divides out MainIAS, rounds the base speed to one decimal through a string
            // round-trip, then stores the rebuilt speed. E.g. MainSpeed 1.45 with MainIAS 0.1
            // gives a base of 1.318, which rounds to 1.3, so 1.43 is stored.
            double tempMainSpd = Convert.ToDouble((CharacterData.MainSpeed / (1 + CharacterData.MainIAS)).ToString("#0.0"));
            CharacterData.MainSpeed = tempMainSpd * (1 + CharacterData.MainIAS);

            double tempCritical = CharacterData.Cri;
            // When FullCri is set, crit chance is treated as 100, which makes the crit factor 1 +
            // Chd/100.
            if (CharacterData.FullCri)
                tempCritical = 100;
            // Multiplies (1 + DEX/100), (1 + summed IAS/100), the per-hit damage (weapon DPS per
            // attack plus average bonus damage), the crit factor, attacks per second and (1 +
            // SkillBonus). Example: DEX 1000, no IAS, Maindps 1000, speed 1.0, no bonus damage,
            // Cri 50, Chd 100 and SkillBonus 0 give 11 * 1 * 1000 * 1.5 * 1 = 16500. The result is
            // also stored in CharacterData.Dps.
            CharacterData.Dps = (1 + (CharacterData.DEX) / 100)
                                      * (1 + (CharacterData.IAS + CharacterData.MainIAS + CharacterData.OffIAS) / 100)
                                      * (CharacterData.Maindps / CharacterData.MainSpeed + (CharacterData.MinDmg + CharacterData.MaxDmg) / 2)
                                      * (1 + (tempCritical) * (CharacterData.Chd) / 10000)
                                      * CharacterData.MainSpeed
                                      *(1+CharacterData.SkillBonus);
            return CharacterData.Dps;

        }

        /// <summary>
        /// Damage of one non-critical hit: per-hit weapon damage plus average bonus damage, scaled
        /// by DEX and SkillBonus. Like DoublehandDamagePerSec, it first rewrites MainSpeed with the
        /// rounded value.
        /// </summary>
        public string DoublehandDphNormal()
        {
            double tempMainSpd = Convert.ToDouble((CharacterData.MainSpeed / (1 + CharacterData.MainIAS)).ToString("#0.0"));
            CharacterData.MainSpeed = tempMainSpd * (1 + CharacterData.MainIAS);
            double normalDamageDPS = (CharacterData.Maindps / CharacterData.MainSpeed +
                                      (CharacterData.MinDmg + CharacterData.MaxDmg) / 2) * (1 + CharacterData.DEX / 100)
                *(1+CharacterData.SkillBonus);
            return normalDamageDPS.ToString(Global.TEXT_FORMAT);
        }

        /// <summary>
        /// Returns the same rounded speed as the other two-hand methods, but does not write it
        /// back.
        /// </summary>
        public double GetMainSpeed()
        {
            return Convert.ToDouble((CharacterData.MainSpeed / (1 + CharacterData.MainIAS)).ToString("#0.0")) * (1 + CharacterData.MainIAS);
           
        }
        public string DoublehandDphCRI()
        {
            double tempMainSpd = Convert.ToDouble((CharacterData.MainSpeed / (1 + CharacterData.MainIAS)).ToString("#0.0"));
            CharacterData.MainSpeed = tempMainSpd * (1 + CharacterData.MainIAS);
            // With a 100% crit chance, the crit factor reduces to 1 + Chd/100, e.g. Chd 150
            // multiplies the non-crit hit by 2.5.
            double criticalDamageDPS = (CharacterData.Maindps / CharacterData.MainSpeed + (CharacterData.MinDmg + CharacterData.MaxDmg) / 2) * (1 + CharacterData.DEX / 100) * (1 + 100 * CharacterData.Chd / 10000)*(1+CharacterData.SkillBonus);
            return criticalDamageDPS.ToString(Global.TEXT_FORMAT);

        }

        /// <summary>
        /// 适用于双手武器
        /// 返回武器最低基础伤害下限
        /// </summary>
        public double GetWeaponDmgFromDps(double dmgps)
        {
            double tempCritical = CharacterData.Cri;
            if (CharacterData.FullCri)
                tempCritical = 100;

            // Inverts DoublehandDamagePerSec to solve for Maindps: divides the target DPS by every
            // multiplier and by MainSpeed, subtracts the average bonus damage, then multiplies by
            // MainSpeed. It uses MainSpeed as stored, without re-rounding. With the stats from
            // that method's example, a target of 16500 gives 1000.
            double mindmg = CharacterData.MainSpeed *
                            (dmgps / (1 + CharacterData.SkillBonus) / (1 + (tempCritical) * (CharacterData.Chd) / 10000) / (1 + (CharacterData.DEX) / 100) / (1 + (CharacterData.IAS + CharacterData.MainIAS + CharacterData.OffIAS) / 100) / CharacterData.MainSpeed -
                                            (CharacterData.MinDmg + CharacterData.MaxDmg) / 2);
            // Stores the target DPS and writes the solved value into both Maindps and
            // PreciousWeaponDps, so later calculations use it.
            CharacterData.Dps = dmgps;
            CharacterData.Maindps = mindmg;
            CharacterData.PreciousWeaponDps = mindmg;
            
            return mindmg;
        }

          
        /// <summary>
        /// 双持武器(带有技能加成)
        /// </summary>
        public double DualDamagePersec()
        {

            double tempMainSpd = Convert.ToDouble((CharacterData.MainSpeed / (1 + CharacterData.MainIAS)).ToString("#0.0"));//武器基础攻速
            double tempOffSpd = Convert.ToDouble((CharacterData.OffSpeed / (1 + CharacterData.OffIAS)).ToString("#0.0"));//武器基础攻速

            // Both hands are rounded the same way as in the two-hand path, and the rebuilt speeds
            // are written back.
            CharacterData.MainSpeed = tempMainSpd * (1 + CharacterData.MainIAS);
            CharacterData.OffSpeed = tempOffSpd * (1 + CharacterData.OffIAS);

            double tempCritical = CharacterData.Cri;

            if( CharacterData.FullCri){
                tempCritical = 100;
            }

            // The numerator is the DEX factor times the combined per-hit damage of both weapons
            // plus Min and Max once each, then the crit and skill factors. The denominator sums
            // the seconds per swing for each hand, with each speed raised by its IAS percentage
            // plus a fixed 0.15. Example: both hands at 1000 DPS and speed 1.0, with no bonuses,
            // IAS, DEX or crit, give 2000 / (1/1.15 + 1/1.15) = 1150.
            CharacterData.Dps = (1 + (CharacterData.DEX) / 100) * (CharacterData.Maindps / CharacterData.MainSpeed + CharacterData.OffDps / CharacterData.OffSpeed + CharacterData.MinDmg + CharacterData.MaxDmg) * (1 +
                                (tempCritical) * (CharacterData.Chd) / 10000) * (1 + CharacterData.SkillBonus) / (
                                    1 / (CharacterData.MainSpeed * (1 + CharacterData.MainIAS / 100 + 0.15))
                                    +
                                    1 / (CharacterData.OffSpeed * (1 + CharacterData.OffIAS / 100 + 0.15)));
            return CharacterData.Dps;

        }
    }
}
