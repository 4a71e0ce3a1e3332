using System;
using System.Collections.Generic;
namespace LOCKet.Task{
    public class LocketTaskManager
    {
        private Dictionary<string, TaskInfoStruc> taskList;
        ILocketTask winInst;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LocketTaskManager(object controlCenter){
            taskList = new Dictionary<string, TaskInfoStruc>();
            winInst = null;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RegisterTask(string taskID, TaskInfoStruc task){
            if (taskList.ContainsKey(taskID)){
                throw new Exception("Duplicate Task Found in Task Manager");
            }
            taskList.Add(taskID, task);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void OnRetrieveCode()
        {
            string code = string.Empty;
            winInst.OnRetrievedPV(code);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void OnValidCodeResult()
        {
            bool valid = false;
            winInst.OnValidatedPasscode(valid);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void RemoveTask(string taskID, bool valid) {
            if (taskList.ContainsKey(taskID)) taskList.Remove(taskID);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void RemoveTask(string taskID){
            if (taskList.ContainsKey(taskID)) taskList.Remove(taskID);
        }

    }
}
