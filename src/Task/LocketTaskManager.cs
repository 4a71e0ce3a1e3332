/*
 * Keeps tasks in a dictionary keyed by task ID. Registering an ID that is already present throws,
 * and removing an unknown ID does nothing.
 */
using System;
using System.Collections.Generic;
namespace LOCKet.Task{
    public class LocketTaskManager
    {
        private Dictionary<string, TaskInfoStruc> taskList;
        ILocketTask winInst;
        /// <summary>
        /// The controlCenter argument is not stored.
        /// </summary>
        public LocketTaskManager(object controlCenter){
            taskList = new Dictionary<string, TaskInfoStruc>();
            winInst = null;
        }
        public void RegisterTask(string taskID, TaskInfoStruc task){
            if (taskList.ContainsKey(taskID)){
                throw new Exception("Duplicate Task Found in Task Manager");
            }
            taskList.Add(taskID, task);
        }
        void OnRetrieveCode()
        {
            string code = string.Empty;
            winInst.OnRetrievedPV(code);
        }
        void OnValidCodeResult()
        {
            bool valid = false;
            winInst.OnValidatedPasscode(valid);
        }
        /// <summary>
        /// The valid flag has no effect on removal.
        /// </summary>
        void RemoveTask(string taskID, bool valid) {
            if (taskList.ContainsKey(taskID)) taskList.Remove(taskID);
        }
        void RemoveTask(string taskID){
            if (taskList.ContainsKey(taskID)) taskList.Remove(taskID);
        }

    }
}
