/*
 * Loads a form by assembly name and type name through AppDomain.CreateInstance. It returns the
 * form only when the form implements IForm.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Remoting;
using wellavio.UI.Model;
using wellavio.Util;
namespace wellavio.UI{
	public class FormCreator{
		public static System.Windows.Forms.Form Create(string FileName,string FormName){
			System.Windows.Forms.Form f;
			//试着从FileName创建Form
			try{
				ObjectHandle vh = AppDomain.CurrentDomain.CreateInstance(FileName,FormName);
				f =(Form) vh.Unwrap();
				if(f==null){
					// Every failure path returns null. No exception leaves this method, including
					// a failed cast in Unwrap.
					new Exception("未找到该功能，请检查动态程序库《"+FileName + "》 中是否包含《"+FormName+"》");
					return null;
				}
				if(!(f is IForm)){
					new Exception("找到该功能，但该功能不符合系统接口文件《IForm》请检查动态程序库《"+FileName + "》 中《"+FormName+"》");
					return null;
				}
				return f;
			}
			catch{
				new Exception("未找到该功能，请检查动态程序库《"+FileName + "》 中是否包含《"+FormName+"》");
				return null;
			}
		}
	}
}
