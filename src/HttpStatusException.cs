/*
 * Exception that carries an HTTP status code and a reason, with a message built from a per-code
 * description. DescribeStatus maps each code it lists, plus 666, to its own table string, and maps
 * any other code to the default message, a separator and the number. SocketConnection throws it
 * when a 100-continue handshake gets another status, and StatusQueue.Dequeue throws the
 * parameterless form when the queue is empty.
 */
using System;
using TalneVel.Http.Common;
using TalneVel.Http;

internal sealed class HttpStatusException: Exception
{
   int statusCode = 0;
   string reason = string.Empty;

   /// <summary>
   /// The parameterless form leaves the status at 0 and the reason empty, and uses only the default
   /// message.
   /// </summary>
   internal HttpStatusException()
      :base(DefaultMessage())
   {
   }

   /// <summary>
   /// The message is the code's description, a table separator, then the reason. In
   /// SendRequestWithBody the reason passed in is the request's absolute URI.
   /// </summary>
   internal HttpStatusException(int statusCode, string reason)
      :base(HttpStatusException.DescribeStatus(statusCode) + StringTable.Get(-660583336) + reason)
   {
      this.statusCode = statusCode;
      this.reason = reason;
   }

   /// <summary>
   /// Returns 0 when the parameterless constructor was used.
   /// </summary>
   internal int StatusCode()
   {
      return statusCode;
   }

   private void SetStatusCode(int value)
   {
      statusCode = value;
   }

   internal string Reason()
   {
      return reason;
   }

   private void SetReason(string value)
   {
      reason = value;
   }

   /// <summary>
   /// The parameterless constructor and the default case of DescribeStatus both use this text, so
   /// unknown codes and empty-queue errors start alike.
   /// </summary>
   internal static string DefaultMessage()
   {
      return StringTable.Get(-660585731);
   }

   /// <summary>
   /// Pure lookup with no side effects, so it is called statically from the constructor's base
   /// call, before any field is set.
   /// </summary>
   internal static string DescribeStatus(int code)
   {
      switch(code)
      {
         #region 1XX 信息，请求收到，继续处理

         // Informational range: only 100 and 101 have entries.
         case 100:
            return StringTable.Get(-660585945);

         case 101:
            return StringTable.Get(-660585881);

         #endregion

         #region 2XX 成功，行为被成功地接受、理解和采纳

         // Success range: each code from 200 to 206 has its own table string.
         case 200:
            return StringTable.Get(-660585554);

         case 201:
            return StringTable.Get(-660585490);

         case 202:
            return StringTable.Get(-660585696);

         case 203:
            return StringTable.Get(-660585623);

         case 204:
            return StringTable.Get(-660579126);

         case 205:
            return StringTable.Get(-660579328);

         case 206:
            return StringTable.Get(-660579251);

         #endregion

         #region 3XX 重定向，为了完成请求，必须进一步执行的动作

         // Redirect range 300 to 307; RedirectFollower follows only 301 and 302 on its own.
         case 300:
            return StringTable.Get(-660578917);

         case 301:
            return StringTable.Get(-660578848);

         case 302:
            return StringTable.Get(-660579021);

         case 303:
            return StringTable.Get(-660578682);

         case 304:
            return StringTable.Get(-660578631);

         case 305:
            return StringTable.Get(-660578789);

         case 306:
            return StringTable.Get(-660578708);

         case 307:
            return StringTable.Get(-660578407);

         #endregion

         #region 4XX 客户端错误，请求包含语法错误或者请求无法实现

         // Client error range: each code from 400 to 417 has its own entry.
         case 400:
            return StringTable.Get(-660578325);

         case 401:
            return StringTable.Get(-660578515);

         case 402:
            return StringTable.Get(-660578433);

         case 403:
            return StringTable.Get(-660580168);

         case 404:
            return StringTable.Get(-660580350);

         case 405:
            return StringTable.Get(-660580286);

         case 406:
            return StringTable.Get(-660579942);

         case 407:
            return StringTable.Get(-660579877);

         case 408:
            return StringTable.Get(-660580056);

         case 409:
            return StringTable.Get(-660579980);

         case 410:
            return StringTable.Get(-660579642);

         case 411:
            return StringTable.Get(-660579592);

         case 412:
            return StringTable.Get(-660579760);

         case 413:
            return StringTable.Get(-660579365);

         case 414:
            return StringTable.Get(-660579543);

         case 415:
            return StringTable.Get(-660581243);

         case 416:
            return StringTable.Get(-660581146);

         case 417:
            return StringTable.Get(-660581311);

         #endregion

         #region 5XX 服务端错误，服务器未能实现合法的请求

         // Server error range: each code from 500 to 505 has its own entry.
         case 500:
            return StringTable.Get(-660580937);

         case 501:
            return StringTable.Get(-660581107);

         case 502:
            return StringTable.Get(-660581031);

         case 503:
            return StringTable.Get(-660580679);

         case 504:
            return StringTable.Get(-660580844);

         case 505:
            return StringTable.Get(-660580462);

         #endregion

         // 666 lies outside the ranges above yet has its own entry.
         case 666:
            return StringTable.Get(-660580368);

         // Any unlisted code falls here, for example 418, 508 or 0. The number itself ends the
         // message, so the code still shows.
         default:
            return HttpStatusException.DefaultMessage() + StringTable.Get(-660580570) + code;
      }
   }
}
