/*
 * Calls a public method on the activator, chosen by the table's "action" entry, and fills each
 * parameter from the table entry whose key equals that parameter's name.
 */
using System;
using System.Collections;
using Fasterflect;
using System.Reflection;
using SimWanClient.mileFen.Dalrelio.Common;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    //反射帮助类
    public class ReflectionHelp
    {
        //根据flow里的数据进行激活操作
        public static object Process(object activator, Hashtable flow)
        {
            string action = flow["action"].ToString();
            Type type = activator.GetType();

            //1.得到方法
            MethodInfo method = type.GetMethod(action);
            ParameterInfo[] pars = method.GetParameters();
            object[] values = new object[pars.Length];

            for (int i = 0; i < pars.Length; i++)
            {
                // A parameter with no matching key in the table is passed as null.
                values[i] = flow[pars[i].Name];
            }
            return method.Invoke(activator, values);
        }
    }
}
