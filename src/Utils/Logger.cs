/*
 * Filters SDK messages against the global AdManager.Verbose mode and writes the ones that pass to
 * the Unity console with a "SolveTo: " prefix. The three public entry points wrap the text in a
 * Message that carries a priority and a verbosity, and Print decides whether it is shown. Level 0
 * silences everything; otherwise errors always print.
 */
using System;
using System.IO.Compression;
using UnityEngine;

namespace SolveTo.Utils
{
	public class Logger
	{
		public class Message{
			public Message(String msg, Priority priority=Priority.MESSAGE, AdManager.VerboseMode verbose=AdManager.VerboseMode.VERBOSE_LEVEL_3){
				this.verbose = verbose;
				this.msg = msg;
				this.priority = priority;
			}
			public Priority priority;
			public AdManager.VerboseMode verbose;
			public String msg;
		}
		public enum Priority{MESSAGE,WARNING,ERROR}
		
		public static void Log(String msg,AdManager.VerboseMode verbose=AdManager.VerboseMode.VERBOSE_LEVEL_3){
			Logger.Print(new Message(msg,verbose:verbose));
		}
		
		public static void LogWarning(String msg){
			Logger.Print(new Message(msg,priority:Priority.WARNING));
		}
		
		public static void LogError(String msg){
			Logger.Print(new Message(msg,priority:Priority.ERROR));	
		}
		
		private static void Print(Message msg){
			AdManager.VerboseMode verbose = AdManager.Verbose;
			// Comparisons use enum order, so a plain message tagged level 3 prints only at level 3
			// or higher, and warnings need level 2 or higher.
			if(verbose!=AdManager.VerboseMode.VERBOSE_LEVEL_0){
				//only print when message type is less or equal to the current verbose mode
				if(msg.priority==Priority.MESSAGE && msg.verbose<=verbose){
					Debug.Log("SolveTo: "+msg.msg);
				}else if(msg.priority==Priority.WARNING && verbose>=AdManager.VerboseMode.VERBOSE_LEVEL_2)
					Debug.LogWarning("SolveTo: "+msg.msg);
				else if(msg.priority==Priority.ERROR){
					Debug.LogError("SolveTo: "+msg.msg);	
				}
			}
		}
	}
}
