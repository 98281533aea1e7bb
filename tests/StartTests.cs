using System;
using System.Diagnostics;
using System.IO;
using Xunit;
// Runs the built Start.exe with mono from temporary client folders, since it takes its own folder as the client's.
public class StartTests {
 /// <summary>
 /// Climbs four folders from the test output folder to the repository root, where src and stubs
 /// sit.
 /// </summary>
 static readonly string Repo=Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,"../../../.."));
 /// <summary>
 /// A null client leaves web_launcher.py absent, while an empty string writes an empty file.
 /// </summary>
 static string Client(string client){string root=Directory.CreateTempSubdirectory().FullName;File.Copy(Path.Combine(Repo,"src/bin/Debug/net48/Start.exe"),Path.Combine(root,"Start.exe"));if(client!=null)File.WriteAllText(Path.Combine(root,"web_launcher.py"),client);return root;}
 // A stand-in python.exe of that version in folder, and pythonw.exe beside it when windowed.
 static string Python(string folder,string version,bool windowed=true){Directory.CreateDirectory(folder);foreach(string name in windowed?new[]{"python.exe","pythonw.exe"}:new[]{"python.exe"}){string file=Path.Combine(folder,name);File.WriteAllText(file,"#!/bin/sh\nPYENV_VERSION="+version+" exec python"+version+" \"$@\"\n");File.SetUnixFileMode(file,(UnixFileMode)0b111_101_101);}return folder;}
 // Reads mono's output to its end, which the client inherits, so the client has ended too on return.
 static (int,string) Run(string root,string path,params string[] args){
  // Arguments are joined with spaces and not quoted.
  ProcessStartInfo info=new ProcessStartInfo("mono",Path.Combine(root,"Start.exe")+" "+string.Join(" ",args)){RedirectStandardOutput=true,RedirectStandardError=true};info.Environment["PATH"]=path+":"+Environment.GetEnvironmentVariable("PATH");
  using Process process=Process.Start(info);string output=process.StandardOutput.ReadToEnd()+process.StandardError.ReadToEnd();process.WaitForExit();return (process.ExitCode,output);
 }
 [Fact] public void StartsTheClient(){
  string root=Client(File.ReadAllText(Path.Combine(Repo,"stubs/web_launcher.py")));Python(Path.Combine(root,"runtime"),"3.13");
  // The expected output is also expected, unchanged, in web_launcher.log.
  Assert.Equal((0,"--desktop in "+root+"\n"),Run(root,""));Assert.Equal("--desktop in "+root+"\n",File.ReadAllText(Path.Combine(root,"web_launcher.log")));
 }
 [Fact] public void CheckModePassesOnTheClientsExitCode(){
  string root=Client("import os,sys;print(sys.argv[1:],os.getcwd(),os.environ['PYTHONUTF8']);sys.exit(7)");Python(Path.Combine(root,"runtime"),"3.13");
  // Expects '--desktop' before the passed '--check', the client folder as working directory,
  // PYTHONUTF8 set to 1, and exit code 7 passed through.
  Assert.Equal((7,"['--desktop', '--check'] "+root+" 1\n"),Run(root,"","--check"));
 }
 [Fact] public void BundledBuildNeverFallsBack(){
  // A usable 3.13 sits on PATH, but the client has an empty runtime folder.
  string good=Python(Directory.CreateTempSubdirectory().FullName,"3.13"),root=Client("");Directory.CreateDirectory(Path.Combine(root,"runtime"));
  Assert.Equal((1,""),Run(root,good,"--check"));
  // BUILD-INFO.json claims a bundled Python with no runtime folder.
  root=Client("");File.WriteAllText(Path.Combine(root,"BUILD-INFO.json"),"{\"bundled_python\": true}");Assert.Equal((1,""),Run(root,good,"--check"));
 }
 [Fact] public void PassesOverIncompatibleCandidates(){
  string root=Client("import sys;print(sys.version_info[:2])");
  // Only the last PATH folder has both version 3.13 and pythonw.exe.
  Assert.Equal((0,"(3, 13)\n"),Run(root,Python(root+"/old","3.12")+":"+Python(root+"/bare","3.13",false)+":"+Python(root+"/good","3.13"),"--check"));
 }
 [Fact] public void FailuresExitOneWithoutDialogInCheckMode(){
  Assert.Equal((1,""),Run(Client(null),"","--check"));Assert.Equal((1,""),Run(Client(""),"","--check"));
 }
}
