/*
 * Finds a 64-bit Python 3.13 interpreter and uses the pythonw.exe beside it to start
 * web_launcher.py in desktop mode, with UTF-8 forced for the child. Main first checks whether the
 * install is bundled. If it is, only the runtime folder is tried. Otherwise Candidates yields
 * paths lazily and Compatible tests each one until one passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
static class AvatarStart {
 /// <summary>
 /// Backslash-escapes embedded quotes before wrapping the value, so a"b becomes "a\"b".
 /// </summary>
 static string Quote(string value){return "\""+value.Replace("\"","\\\"")+"\"";}
 /// <summary>
 /// Yields in priority order: the runtime folder, the local .venv, conda, the per-user 3.13
 /// install, registry entries for 3.13 in the user hive then the machine hive, and finally each
 /// PATH entry.
 /// </summary>
 static IEnumerable<string> Candidates(string root){
  yield return Path.Combine(root,"runtime","python.exe");
  yield return Path.Combine(root,".venv","Scripts","python.exe");
  string profile=Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
  yield return Path.Combine(profile,"miniconda3","python.exe");
  yield return Path.Combine(profile,"anaconda3","python.exe");
  yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Programs","Python","Python313","python.exe");
  foreach(RegistryKey hive in new RegistryKey[]{Registry.CurrentUser,Registry.LocalMachine}){
   // A missing key is skipped; ExecutablePath is tried before the default InstallPath directory.
   using(RegistryKey key=hive.OpenSubKey(@"SOFTWARE\Python\PythonCore\3.13\InstallPath")){if(key==null)continue;string exe=key.GetValue("ExecutablePath") as string;if(!string.IsNullOrEmpty(exe)){yield return exe;}string dir=key.GetValue("") as string;if(!string.IsNullOrEmpty(dir))yield return Path.Combine(dir,"python.exe");}
  }
  foreach(string path in (Environment.GetEnvironmentVariable("PATH")??"").Split(Path.PathSeparator)){if(string.IsNullOrWhiteSpace(path))continue;yield return Path.Combine(path.Trim().Trim('"'),"python.exe");}
 }
 static bool Compatible(string executable){
  // Rejects interpreters without a sibling pythonw.exe, because that file is what gets launched.
  if(!File.Exists(executable)||!File.Exists(Path.Combine(Path.GetDirectoryName(executable),"pythonw.exe")))return false;
  // The probe prints 1 only for version 3.13 with 8-byte pointers; a run over 8 seconds is killed
  // and counts as incompatible.
  try{ProcessStartInfo info=new ProcessStartInfo(executable,"-c \"import sys,struct;print(int(sys.version_info[:2]==(3,13) and struct.calcsize('P')==8))\"");info.UseShellExecute=false;info.CreateNoWindow=true;info.RedirectStandardOutput=true;info.RedirectStandardError=true;using(Process probe=Process.Start(info)){if(!probe.WaitForExit(8000)){probe.Kill();return false;}return probe.ExitCode==0&&probe.StandardOutput.ReadToEnd().Trim()=="1";}}catch{return false;}
 }
 [STAThread] static int Main(string[] args){
  string root=AppDomain.CurrentDomain.BaseDirectory;
  // Any failure shows a message box, except under --check, and returns 1.
  try{
   if(!File.Exists(Path.Combine(root,"web_launcher.py"))) throw new Exception("请先完整解压客户端，再双击 Start.exe。");
   // A bundled install never falls back to a system interpreter.
   string python=null;string buildInfo=Path.Combine(root,"BUILD-INFO.json");bool bundled=Directory.Exists(Path.Combine(root,"runtime"))||(File.Exists(buildInfo)&&System.Text.RegularExpressions.Regex.IsMatch(File.ReadAllText(buildInfo),"\"bundled_python\"\\s*:\\s*true"));
   if(bundled){string embedded=Path.Combine(root,"runtime","python.exe");if(!Compatible(embedded))throw new Exception("内置运行环境缺失或损坏，请重新完整解压或重新安装数字人。");python=Path.Combine(root,"runtime","pythonw.exe");}
   if(python==null)foreach(string candidate in Candidates(root)){if(Compatible(candidate)){python=Path.Combine(Path.GetDirectoryName(candidate),"pythonw.exe");break;}}
   if(python==null) throw new Exception("未找到 Python 3.13 64 位环境。请安装 Python 3.13 x64（包含 pythonw.exe）后重试。");
   string argument="-u "+Quote(Path.Combine(root,"web_launcher.py"))+" --desktop";
   bool check=args.Length==1&&args[0]=="--check";
   // Only the single argument --check is accepted.
   if(check){argument+=" --check";}else if(args.Length!=0){throw new Exception("Start.exe 不接受额外参数，请在 startup-config.json 中修改启动设置。");}
   ProcessStartInfo info=new ProcessStartInfo(python,argument);info.WorkingDirectory=root;info.UseShellExecute=false;info.CreateNoWindow=true;info.EnvironmentVariables["PYTHONUTF8"]="1";info.EnvironmentVariables["PYTHONIOENCODING"]="utf-8";
   // Under --check the child's exit code is returned; otherwise the launcher exits without
   // waiting.
   using(Process child=Process.Start(info)){if(check){child.WaitForExit();return child.ExitCode;}}
   return 0;
  }catch(Exception exception){if(!(args.Length==1&&args[0]=="--check")){System.Windows.Forms.MessageBox.Show(exception.Message,"数字人启动",System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Error);}return 1;}
 }
}
