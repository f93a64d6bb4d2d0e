using System;
using System.Collections;
using UnityEngine;

namespace DralaRo {
    // Runs a piece of simulation work behind the loading curtain, then hands control back.
    public static class SimulationTask {
        public static void Start(string message,Func<IEnumerator> work,Action done){
            if(!StudyLoading.Run(message,()=>Routine(work,done),error=>{Debug.LogWarning(error.Message);done?.Invoke();},false))done?.Invoke();
        }
        static IEnumerator Routine(Func<IEnumerator> work,Action done){yield return work();done?.Invoke();}
    }
}
