/*
 * Checks whether a RAPID task on a controller builds cleanly, and writes RAPID-related log
 * messages. CheckRapidErrors asks the controller connection for the task's state. Unless the task
 * is ready or started, it builds the task while holding the Edit mastership resource and maps the
 * build result onto RAPIDError. Each logging method puts a caller-supplied prefix before a
 * formatted resource message naming the task, and logs it under the "Rapid" category.
 */
using ABB.Robotics.RobotStudio;
using RobotStudio.Services.Controller;
using RobotStudio.Services.RobApi;

using System.Threading.Tasks;

namespace ValleTia.Controller {
    public class RapidHelper {
        internal async static Task<RAPIDError> CheckRapidErrors(ABB.Robotics.RobotStudio.Stations.RsTask task) {
            // A task whose parent is not an IRC5 controller, or a controller with no connection,
            // gives a null connection and is reported as having no errors.
            RobControllerConnection conn = (task.Parent as ABB.Robotics.RobotStudio.Stations.RsIrc5Controller)?.GetControllerConnection();
            if (conn == null) {
                return RAPIDError.None;
            }

            RobTaskState taskState = await conn.Rapid.GetTaskState(task.Name);

            // Ready or Started tasks skip the build and are reported as error free.
            if (taskState == RobTaskState.Ready || taskState == RobTaskState.Started) {
                return RAPIDError.None;
            }

            return await conn.MastershipHelper.ExecuteWithResourceAsync(RobMastershipResource.Edit, async () => {
                RobRapidError rapErr = await conn.Rapid.Build(task.Name);
                // Semantic is checked first, so a build that flags both semantic and syntax errors
                // returns Semantic.
                return rapErr.SemanticError ? RAPIDError.Semantic :
                    rapErr.SyntaxError ? RAPIDError.Syntax :
                                        RAPIDError.None;
            },
            requestTakeWhenContended: true);
        }

        internal static void LogRapidSyntaxError(string messagePrefix, string taskName) {
            Logger.AddMessage(new LogMessage(
                messagePrefix + string.Format(ValleTia.Controller.ControllerResource.TASK_RAPID_SYNTAX_ERRORS, taskName),
                "Rapid",
                LogMessageSeverity.Error)
            );
        }

        internal static void LogRapidSemanticError(string messagePrefix, string taskName, bool warning) {
            string msg = messagePrefix + string.Format(ValleTia.Controller.ControllerResource.TASK_RAPID_SEMANTIC_ERRORS, taskName);
            // The same message is logged as a warning or as an error depending on the caller's
            // flag.
            LogMessageSeverity severity = warning ? LogMessageSeverity.Warning : LogMessageSeverity.Error;
            Logger.AddMessage(new LogMessage(msg, "Rapid", severity));
        }

        internal static void LogTaskExecuting(string messagePrefix, string taskName) {
            Logger.AddMessage(new LogMessage(
                messagePrefix + string.Format(ValleTia.Controller.ControllerResource.TASK_WRONG_STATE_EXECUTING, taskName),
                "Rapid",
                LogMessageSeverity.Error)
            );
        }

        public enum RAPIDError {
            None, Semantic, Syntax,
        }
    }
}
