/*
 * Controls access through a system mutex, named by ResourceLookup.C(2765), waiting up to 15
 * seconds to acquire it; a zero timeout would skip the mutex entirely, so TryAcquire returns true.
 * Also left-pads strings with zeros to eight characters.
 */
namespace App.Synchronization{internal sealed class TimeoutMutex{private int timeoutMilliseconds;private System.Threading.Mutex mutex;public TimeoutMutex(){
this.timeoutMilliseconds=15;if(this.timeoutMilliseconds<1){this.timeoutMilliseconds=0;}
this.timeoutMilliseconds*=1000;if(this.timeoutMilliseconds==0){this.mutex=null;}else{this.mutex=new System.Threading.Mutex(false,ResourceLookup.C(2765));}}public bool TryAcquire(){if(this.timeoutMilliseconds==0){return true;}
// Call Release only after a successful TryAcquire, on the same thread, because ReleaseMutex throws
// when the caller does not own the mutex.
return this.mutex.WaitOne(this.timeoutMilliseconds,false);}public void Release(){if(this.timeoutMilliseconds>0){this.mutex.ReleaseMutex();}}}internal static class StringExtensions{public static string PadToEightDigits(this string value){return value.PadLeft(8,'0');}}}
