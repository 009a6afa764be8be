/*
 * Creates or corrects a single save task that mirrors the phase two campaign state from the
 * server, and builds the event's introduction text. Accept is only meant for stage 2 or later,
 * with supplies granted and a positive session. It calls persist only when it added or rewrote the
 * task.
 */
using System;
using System.Collections.Generic;

namespace TorsaVia.WorldBoss
{
    public static class WorldBossPhaseTwoQuest
    {
        public const string TaskId="WB_DUANZHANG_PHASE2";
        public const string Name="讨伐断章之影·陆青鱼";
        public static bool IsEvent(string id)=>id=="WB_FRIENDS_GIFT"||id==TaskId||id=="WB_DUANZHANG_PHASE1";
        public static void Accept(SavePlayer save,WbEnergy state,Action persist){
            if(save==null||state==null||state.stage<2||!state.suppliesGranted||state.sessionId<=0)return;
            save.tasks??=new List<TaskInstance>();
            var task=save.tasks.Find(t=>t.id==TaskId);
            bool changed=false;
            if(task==null){
                task=new TaskInstance{id=TaskId,taskName=Name};
                save.tasks.Add(task);
                changed=true;
            }
            // The objective id encodes the state: "0" while running, "1" for victory, "2" for
            // "failed" or "failure", and "3" for any other ended result.
            var expected=state.campaignEnded?state.campaignResult=="victory"?"1":state.campaignResult=="failed"||state.campaignResult=="failure"?"2":"3":"0";
            var expectedStat=state.campaignEnded?TaskStat.Finished:TaskStat.Normal;
            // Any mismatch, including a task left over from an earlier session, replaces the
            // task's fields and resets it to exactly one objective.
            if(task.eventSessionId!=state.sessionId||task.taskStat!=expectedStat||task.taskName!=Name||task.taskList==null||task.taskList.Count!=1||task.taskList[0].id!=expected||task.taskList[0].isFinished!=state.campaignEnded){
                task.eventSessionId=state.sessionId;task.taskName=Name;task.taskStat=expectedStat;
                task.taskList=new List<TaskItemInstance>{new TaskItemInstance{id=expected,isFinished=state.campaignEnded}};
                changed=true;
            }
            if(changed&&persist!=null)persist();
        }
        public static string Introduction(WbEnergy state){
            // Used when the start time is missing or out of range. Otherwise the date is shown in
            // UTC+8.
            string date="11月5日";
            if(state!=null&&state.phaseTwoStartsAt>0){
                try{date=DateTimeOffset.FromUnixTimeSeconds(state.phaseTwoStartsAt).ToOffset(TimeSpan.FromHours(8)).ToString("M月d日");}
                catch(ArgumentOutOfRangeException){}
            }
            // Falls back to 5 days when the duration is missing or not positive.
            int days=state!=null&&state.phaseTwoDurationDays>0?state.phaseTwoDurationDays:5;
            return "根据最近检测到的能量波动，我们推测断章之影的残影分身已经开始融合进化了。\n从"+date+"开始，每天中午12点到14点和晚上20点到22点，它的本体都会出现在废土任意城镇与分身融合，这是我们讨伐它的唯一机会。\n我们需要在"+days+"天内将它消灭，否则它将对废土造成巨大破坏。\n这是关于断章之影的具体情报，请仔细阅读。\n请与其他猎人一起保卫废土吧！";
        }
    }
}
