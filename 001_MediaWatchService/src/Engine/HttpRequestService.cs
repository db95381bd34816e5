/*
 * Sends a request object as UTF-8 XML in an HTTP POST to the configured server URL, with a
 * 30-second timeout, and reads the whole reply into memory. The reply is parsed as XML, and its
 * Head/Tid chooses a factory in RespTypes that builds the matching response object, which then
 * fills itself from the document. Each stage maps its own failure to a separate code from
 * ConstDef: transport, XML, unknown Tid and response parsing. Two licence-related RespCodes are
 * handed back as the return value itself.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;
using System.Collections.Generic;

using MediaWatchService.ServerProtocol;

namespace MediaWatchService.Engine
{
    /// <summary>
    /// Posts a request XML to the server (AppConfig.ServerUrl) and parses the reply into the
    /// response class of its Head/Tid.
    /// </summary>
    public static class HttpRequestService
    {
        /// <summary>
        /// The members take their numbers from ConstDef, so callers can compare the return value
        /// with either the enum or the constants.
        /// </summary>
        public enum ServerRetCode
        {
            Retcode_Success = ConstDef.SERVER_HTTPREQ_RETURN_OK,
            RetCode_NetworkError = ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT,
            RetCode_DecodeXMLError = ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR,
            RetCode_ParseError = ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND,
            RetCode_UnknownError = ConstDef.SERVER_HTTPREQ_RETURN_UNKNOWERROR
        }

        /// <summary>
        /// 回包Tid与回包类 (the reply Tid is the request Tid)
        /// </summary>
        private static readonly Dictionary<int, Func<ProtocolRespBase>> RespTypes = new Dictionary<int, Func<ProtocolRespBase>>
        {
            { 10001, () => new TerminalRegisterResp() },
            { 10002, () => new TerminalLoginResp() },
            { 11001, () => new TerminalLogoutResp() },
            { 11002, () => new ScreenMsgUpResp() },
            { 11003, () => new DownLoadServerResp() },
            { 11004, () => new TodoInstructionsResp() },
            { 11005, () => new InstructionsResultsUpResp() },
            { 11006, () => new HeartStateUpResp() },
            { 11007, () => new DownloadStateUpResp() },
            { 11008, () => new PlayerStateResp() }
        };

        /// <summary>
        /// 0 when the reply parsed into resp (the caller checks resp.RespCode), -1 no connection,
        /// -2 not XML, -3 Tid unknown, -4 other; the reply's RespCode itself when it is
        /// ARRIVE_TERMINAL_COUNT or LICENCE_EXPIRE.
        /// </summary>
        public static int ReqHttpXmlPack(ProtocolReqBase req, ref ProtocolRespBase resp)
        {
            // The reply is buffered so that XML parsing starts only after the response and its
            // stream have been closed.
            MemoryStream reply = new MemoryStream();
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(AppConfig.Instance().ServerUrl);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                request.Timeout = 30000;
                // ContentLength must count bytes, not characters: for example, "终端" is 2
                // characters but 6 UTF-8 bytes.
                byte[] data = Encoding.UTF8.GetBytes(req.ObjectToXml().OuterXml);
                request.ContentLength = data.Length;
                using (Stream reqStream = request.GetRequestStream())
                    reqStream.Write(data, 0, data.Length);
                using (WebResponse response = request.GetResponse())
                using (Stream respStream = response.GetResponseStream())
                    respStream.CopyTo(reply);
            }
            catch (WebException ex)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, string.Format(ConstDef.SERVER_ASK_INFO, req.Tid, ex.Status, ex.Message));
                // ProtocolError means the server did answer, but with an HTTP error status such as
                // 500, so it counts as an unknown error. Timeouts and connect failures count as a
                // network error.
                return ex.Status == WebExceptionStatus.ProtocolError ? (int)ServerRetCode.RetCode_UnknownError : (int)ServerRetCode.RetCode_NetworkError;
            }
            catch (Exception ex)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, string.Format(ConstDef.SERVER_ASK_INFO, req.Tid, (int)ServerRetCode.RetCode_UnknownError, ex.Message));
                return (int)ServerRetCode.RetCode_UnknownError;
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                // CopyTo leaves the position at the end of the buffer. Without this rewind, Load
                // would see no data and the call would end as an XML error.
                reply.Position = 0;
                doc.Load(reply);
            }
            catch (XmlException)
            {
                return (int)ServerRetCode.RetCode_DecodeXMLError;
            }

            Func<ProtocolRespBase> create;
            XmlNode headNode = XmlFuns.FindChildNode(XmlFuns.GetRootNode(doc), "Head");
            // A reply with no Head element, or with a Tid missing from RespTypes, is reported as a
            // parse error, and resp is left untouched.
            if (headNode == null || !RespTypes.TryGetValue(XmlFuns.ReadChildNodeInt(headNode, "Tid"), out create))
                return (int)ServerRetCode.RetCode_ParseError;
            try
            {
                // resp is assigned before XmlToObject runs, so if parsing throws, the caller's
                // reference still points at a partly filled object.
                resp = create();
                resp.XmlToObject(doc);
            }
            catch (Exception ex)
            {
                GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, string.Format(ConstDef.SERVER_ASK_INFO, req.Tid, (int)ServerRetCode.RetCode_UnknownError, ex.Message));
                return (int)ServerRetCode.RetCode_UnknownError;
            }
            // The licence checks reach the caller as the return value itself.
            if (resp.RespCode == ConstDef.ARRIVE_TERMINAL_COUNT || resp.RespCode == ConstDef.LICENCE_EXPIRE)
                return resp.RespCode;
            // Any other RespCode, including a failure reported by the server, still returns
            // success here, and the caller has to check resp.RespCode.
            return (int)ServerRetCode.Retcode_Success;
        }
    }
}
