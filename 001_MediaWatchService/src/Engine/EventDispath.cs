/*
 * Routes the player responses and requests that EventDealer raises into per-type handlers, and
 * reports command outcomes to the server. The constructor attaches one private handler to each of
 * the EventDealer singleton's EventTid1001 to EventTid1009 events. Each handler first casts the
 * received packet to its expected response type and silently drops anything else. The heartbeat
 * handler records player state in the session store and answers over the named pipe. Start, stop,
 * insert-message and stop-insert handlers map the packet Tid to a command-cache key through
 * GetCommandCid, mark the cached command, post an InstructionsResultsUpReq over HTTP and then log
 * the result.
 */
using System;
using MediaWatchService.ClientProtocol;
using MediaWatchService.ServerProtocol;
using MediaWatchService.Engine;


namespace MediaWatchService.Engine
{
	/// <summary>
	/// 事件分发处理
	/// </summary>
	public class EventDispath
	{
		/// <summary>
		/// Translates a protocol Tid into the key under which the command cache stores the matching
		/// server instruction. Only the result handlers call it, and they treat any result that is
		/// not positive as "nothing to report".
		/// </summary>
		private int GetCommandCid(int Tid)
		{
			// Zero is the "no command" result. Heartbeats keep it, and so does any Tid not listed
			// in the switch, so a caller checking cid <= 0 returns without touching the cache.
			int cid = 0;

			// Example: a StopPlayResp whose Tid equals PROTOCOL_STOPPLAY yields 1002, so
			// ClientStopPlayDeal looks up the command cache entry stored under 1002.
			switch (Tid)
			{
				// Heartbeats answer no server instruction, so cid stays 0 for them.
				case ConstDef.PROTOCOL_HEARTBEAT:
					//播放器上报心跳回包
					break;
				// The project-update handler in this class does not call GetCommandCid, so this
				// mapping only takes effect if another caller passes this Tid.
				case ConstDef.PROTOCOL_PROJECTUPDATE:
					//更新播放器管道信息请求回包
					cid = 1009;
					break;
				case ConstDef.PROTOCOL_STARTPLAY:
					//播放器开始播放回包
					cid = 1001;
					break;
				case ConstDef.PROTOCOL_STOPPLAY:
					//播放器停止播放回包
					cid = 1002;
					break;
				case ConstDef.PROTOCOL_INSERTMSG:
					//播放器插播消息回包
					cid = 1007;
					break;
				case ConstDef.PROTOCOL_INSERTPROJECT:
					//播放器插播节目回包
					cid = 1008;
					break;
				case ConstDef.PROTOCOL_STOPINSERTPROJECT:
					//播放器停止插播节目回包
					cid = 1012;
					break;
				case ConstDef.PROTOCOL_STOPINSERTMSG:
					//播放器停止插播消息回包
					cid = 1013;
					break;
			}
			// Returns 0 for every Tid not matched above, including duplicate or unknown values.
			return cid;
		}

		/// <summary>
		/// Wiring happens in the constructor, so the handlers start receiving packets once an
		/// instance exists. Each extra instance subscribes again, and every event would then be
		/// handled once per instance. Nothing here unsubscribes, so the EventDealer singleton keeps
		/// the instance alive through its delegates.
		/// </summary>
		public EventDispath()
		{
			//心跳
			GlobeInstances.EventDealerInstance().EventTid1001 += new EventDealer.CommDelegate(ClientHeartDeal);
			//更新播放器管道信息请求回包
			GlobeInstances.EventDealerInstance().EventTid1002 += new EventDealer.CommDelegate(ClientProjectUpdateDeal);
			//播放器开始播放回包
			GlobeInstances.EventDealerInstance().EventTid1003 += new EventDealer.CommDelegate(ClientStartPlayDeal);
			//播放器停止播放回包
			GlobeInstances.EventDealerInstance().EventTid1004 += new EventDealer.CommDelegate(ClientStopPlayDeal);
			//播放器插播消息回包
			GlobeInstances.EventDealerInstance().EventTid1005 += new EventDealer.CommDelegate(ClientInsertMsgDeal);
			//播放器插播节目回包
			GlobeInstances.EventDealerInstance().EventTid1006 += new EventDealer.CommDelegate(ClientInsertProjectDeal);
			//播放器停止插播节目回包
			GlobeInstances.EventDealerInstance().EventTid1007 += new EventDealer.CommDelegate(ClientStopInsertProjectDeal);
			//播放器停止插播消息回包
			GlobeInstances.EventDealerInstance().EventTid1008 += new EventDealer.CommDelegate(ClientStopInsertMsgDeal);
            //播放器指令请求
            GlobeInstances.EventDealerInstance().EventTid1009 += new EventDealer.CommDelegate(ClientCmdDeal);
		}

		/// <summary>
		/// Handles a player heartbeat: logs it, stores the player's current line state, and echoes
		/// a HeartBeatReq back on the pipe the heartbeat names. The reply carries ReturnCode 0 or
		/// -1, depending on whether the session store accepted the screen code.
		/// </summary>
		private void ClientHeartDeal(ProtocolReceiveBase pb)
		{
			// A packet of another type routed to this event yields null and is ignored, with no
			// log and no reply.
			HeartBeatResp resp = pb as HeartBeatResp;

			if (resp == null)
				return;

			// The fields are copied up front because screenCode and pipeName are reused both for
			// the session update and for addressing the reply.
			string screenCode = resp.ScreenCode;
			string pipeName = resp.PipeName;
			string projectName = resp.CurrentProjectName;
			string secneName = resp.CurrentSecneName;
			DateTime projectBegPlayTime = resp.ProjectBegPlayTime;
			DateTime secneBegPlayTime = resp.SecneBegPlayTime;

			// The log line uses the resp fields directly, so it matches the values passed to
			// SetPlayerLineInfo below.
			string msg = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
				resp.Tid, resp.ScreenCode, resp.PipeName, "收到客户端心跳");
			GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, msg);

			//更新播放器管道信息
			bool ret = GlobeInstances.PlayerSessionInstance().SetPlayerLineInfo(
				screenCode, 
				pipeName, 
				projectName, 
				secneName,
				projectBegPlayTime,
				secneBegPlayTime,
				resp.ItemId,
				resp.PageId,
                resp.InsertMsg);

			// SetPlayerLineInfo's boolean decides the reply code; per the log text of the false
			// branch, false means the screen code was rejected as invalid.
			if (ret)
			{
				//回包
				HeartBeatReq req = new HeartBeatReq();
				req.ScreenCode = screenCode;
				// A ReturnCode of 0 tells the player its heartbeat state was recorded.
				req.ReturnCode = 0;

				//发送回包
				if (ClassPipe.SendProData(pipeName, req))
				{
					// The reply is logged only when SendProData reports success; a failed send
					// leaves no log entry and is not retried.
					string tempMsg = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
								req.Tid, req.ScreenCode, pipeName, "发送播放器心跳回包");
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, tempMsg);
				}
			}
			else
			{
				//回包
				HeartBeatReq req = new HeartBeatReq();
				req.ScreenCode = screenCode;
				// A ReturnCode of -1 still gets sent back, so the player learns that its screen
				// code was not accepted instead of timing out.
				req.ReturnCode = -1;

				//发送回包
				if (ClassPipe.SendProData(pipeName, req))
				{
					string tempMsg = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
								req.Tid, req.ScreenCode, pipeName, "发送播放器心跳回包,收到无效的屏幕编号");
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, tempMsg);
				}
			}
		}

		/// <summary>
		/// Handles the player's acknowledgement of a pipe or project update. It only logs the
		/// return code and posts it to the UI as an Alarm; no command cache entry is changed and no
		/// result is reported to the server.
		/// </summary>
		private void ClientProjectUpdateDeal(ProtocolReceiveBase pb)
		{
			ProjectUpdateResp resp = pb as ProjectUpdateResp;

			if (resp == null)
				return;

			string msg = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
					resp.Tid, resp.ScreenCode, resp.PipeName, "收到客户端屏道更新回包,返回码:" + resp.ReturnCode);
			GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, msg);

            // PostSelfMessage carries the same text as the log line, so an operator sees the
            // player's ReturnCode without opening the log.
            MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Alarm, msg);
		}
		/// <summary>
		/// Handles the player's reply to a start-play command. It logs and alarms, finds the cached
		/// command via GetCommandCid and FindLast, marks it as awaiting upload, and reports success
		/// or failure to the server over HTTP. Only a server reply of SUCCESS moves the entry to
		/// CsDealUpload. The stop-play, insert-message, stop-insert-project and stop-insert-message
		/// handlers follow the same steps and differ only in ExecMsg and log wording.
		/// </summary>
		private void ClientStartPlayDeal(ProtocolReceiveBase pb)
		{
			StartPlayResp resp = pb as StartPlayResp;

			if (resp == null)
				return;

			string msg = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
					resp.Tid, resp.ScreenCode, resp.PipeName, "收到客户端开始播放回包,返回码:" + resp.ReturnCode);

			GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, msg);
            // The alarm is posted before the cache lookup, so the operator sees the reply even
            // when no cached command matches it.
            MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Alarm, msg);

            //查找指令的ID索引      			
            int cid = GetCommandCid(resp.Tid);
			// Without a mapped cache key there is no server instruction to report against, so
			// processing ends after logging.
			if(cid<=0) return;

			// A null result means no instruction is cached under this key; the early return below
			// skips the upload in that case.
			CommandCache.CommandInfoEx infoEx = GlobeInstances.CommandCacheInstance().GetCommand(cid);

			if (infoEx == null) return;

			// Only the single entry that FindLast returns is updated and reported; other entries
			// under the same key are left unchanged.
			CommandCache.CommandInfo info = infoEx.FindLast();

			if (info != null)
			{
				// SendToPlayer and DealFlag are set before the HTTP call. The entry is therefore
				// marked whatever the upload outcome, and any later failure leaves it at
				// CsDealUnUpLoad.
				info.SendToPlayer = 3; 
				info.DealFlag = CommandCache.CommandState.CsDealUnUpLoad;

				//上报这条指令处理成
				InstructionsResultsUpReq req = new InstructionsResultsUpReq();
				// The report names exactly one command, so no further results are announced as
				// waiting.
				req.WaitingCount = 0;
				// SeqNo ties the report to the cached instruction's Id, which is how the server
				// matches the result to the command it issued.
				req.SeqNo = info.Id;
				// A ReturnCode other than 0 from the player is reported as a failed execution.
				req.ExecCode = resp.ReturnCode == 0 ? ConstDef.COMMAND_SUCESS_STATE : ConstDef.COMMAND_FAIL_STATE;
				// ExecMsg is the only human-readable part of the report; each handler uses its own
				// fixed text.
				req.ExecMsg = "播放器开始播放";

				// ReqHttpXmlPack fills pbBase through the ref parameter. Its int result is checked
				// first, and pbBase is read only in the OK branch.
				ProtocolRespBase pbBase = null;
				//发送上报指令处理结果
				int tRet = HttpRequestService.ReqHttpXmlPack(req, ref pbBase);

				// Only this branch can promote the entry to CsDealUpload. Every other return code
				// below just logs at Debug level and posts an Error-level message, leaving
				// DealFlag at CsDealUnUpLoad.
				if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_OK)
				{
					// A transport-level OK does not guarantee the decoded packet is an
					// InstructionsResultsUpResp, so the type is checked before RespCode is read.
					InstructionsResultsUpResp subResp = pbBase as InstructionsResultsUpResp;
					if (subResp == null)
					{
						// On a wrong packet type the entry keeps CsDealUnUpLoad, and the log
						// records the command Id so the report can be traced.
						string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
							req.Tid, tRet, "上报开始播放,错误的包类型,指令ID" + info.Id.ToString());
						GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
					}
					else
					{
						string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
							req.Tid, tRet, "上报开始播放,指令ID" + info.Id.ToString() + "返回码" + subResp.RespCode);
						GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                        // Only a report the server accepted marks the entry uploaded; otherwise
                        // it stays pending.
                        if (subResp.RespCode == ServerResponseCode.SUCCESS) info.DealFlag = CommandCache.CommandState.CsDealUpload;
                        // This message is posted at Error level even when RespCode is SUCCESS, so
                        // the UI shows every server answer the same way.
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
					}
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT)
				{
					// Disconnect, TID-not-found, XML-error and unknown-error results all produce
					// the same log text; only the tRet value in the message tells them apart.
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报开始播放,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报开始播放,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报开始播放,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_UNKNOWERROR)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报开始播放,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else
				{
					// Any tRet value not named above ends up here and is handled like the other
					// failures.
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报开始播放,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
			}
		}
		/// <summary>
		/// Handles the player's reply to a stop-play command, taking the same path as
		/// ClientStartPlayDeal: map the Tid to cache key 1002, mark the entry FindLast returns, and
		/// upload the execution result.
		/// </summary>
		private void ClientStopPlayDeal(ProtocolReceiveBase pb)
		{
			StopPlayResp resp = pb as StopPlayResp;

			if (resp == null)
				return;

			string msg = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
					resp.Tid, resp.ScreenCode, resp.PipeName, "收到客户端停止播放回包,返回码:" + resp.ReturnCode);
			GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, msg);
            MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Alarm, msg);

			//查找指令的ID索引      			
            int cid = GetCommandCid(resp.Tid);
            if (cid <= 0) return;
            
            CommandCache.CommandInfoEx infoEx = GlobeInstances.CommandCacheInstance().GetCommand(cid);

			if (infoEx == null) return;

			CommandCache.CommandInfo info = infoEx.FindLast();

			// A null from FindLast means there is nothing to mark or report, so only the earlier
			// log and alarm remain.
			if (info != null)
			{
				info.SendToPlayer = 3; 
				info.DealFlag = CommandCache.CommandState.CsDealUnUpLoad;

				//上报这条指令处理成
				InstructionsResultsUpReq req = new InstructionsResultsUpReq();
				req.WaitingCount = 0;
				req.SeqNo = info.Id;
				// As in the start-play handler, any nonzero player ReturnCode is reported as
				// COMMAND_FAIL_STATE; for example, -1 and 5 both count as failure.
				req.ExecCode = resp.ReturnCode == 0 ? ConstDef.COMMAND_SUCESS_STATE : ConstDef.COMMAND_FAIL_STATE;
				req.ExecMsg = "播放器停止播放返回";

				ProtocolRespBase pbBase = null;
				//发送上报指令处理结果
				int tRet = HttpRequestService.ReqHttpXmlPack(req, ref pbBase);

				if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_OK)
				{
					InstructionsResultsUpResp subResp = pbBase as InstructionsResultsUpResp;
					if (subResp == null)
					{
						string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
							req.Tid, tRet, "上报停止播放,错误的包类型,指令ID" + info.Id.ToString());
						GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
					}
					else
					{
						string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
							req.Tid, tRet, "上报停止播放,指令ID" + info.Id.ToString() + "返回码" + subResp.RespCode);
						GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                        // Only here, after a typed reply with SUCCESS, does the entry reach
                        // CsDealUpload.
                        if (subResp.RespCode == ServerResponseCode.SUCCESS) info.DealFlag = CommandCache.CommandState.CsDealUpload;
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
					}
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止播放,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止播放,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止播放,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_UNKNOWERROR)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止播放,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止播放,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
			}
		}
		/// <summary>
		/// Handles the player's reply to an inserted message. It follows the start-play flow with
		/// cache key 1007 and its own ExecMsg, so the server learns whether the message was shown.
		/// </summary>
		private void ClientInsertMsgDeal(ProtocolReceiveBase pb)
		{
			InsertMsgResp resp = pb as InsertMsgResp;

			if (resp == null)
				return;

			string msg = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
					resp.Tid, resp.ScreenCode, resp.PipeName, "收到客户端插播消息,返回码:" + resp.ReturnCode);
			GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, msg);
            MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Alarm, msg);

			//查找指令的ID索引      			
            int cid = GetCommandCid(resp.Tid);
            if (cid <= 0) return;
            
            CommandCache.CommandInfoEx infoEx = GlobeInstances.CommandCacheInstance().GetCommand(cid);

			if (infoEx == null) return;

			CommandCache.CommandInfo info = infoEx.FindLast();

			if (info != null)
			{
				info.SendToPlayer = 3; 
				info.DealFlag = CommandCache.CommandState.CsDealUnUpLoad;

				//上报这条指令处理成
				InstructionsResultsUpReq req = new InstructionsResultsUpReq();
				req.WaitingCount = 0;
				req.SeqNo = info.Id;
				// The player's ReturnCode is reduced to success or failure; any other detail it
				// carries appears only in the log line above.
				req.ExecCode = resp.ReturnCode == 0 ? ConstDef.COMMAND_SUCESS_STATE : ConstDef.COMMAND_FAIL_STATE;
				req.ExecMsg = "播放器插播消息返回";

				ProtocolRespBase pbBase = null;
				//发送上报指令处理结果
				int tRet = HttpRequestService.ReqHttpXmlPack(req, ref pbBase);

				if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_OK)
				{
					InstructionsResultsUpResp subResp = pbBase as InstructionsResultsUpResp;
					if (subResp == null)
					{
						string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
							req.Tid, tRet, "上报插播消息,错误的包类型,指令ID" + info.Id.ToString());
						GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
					}
					else
					{
						string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
							req.Tid, tRet, "上报插播消息,指令ID" + info.Id.ToString() + "返回码" + subResp.RespCode);
						GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                        if (subResp.RespCode == ServerResponseCode.SUCCESS) info.DealFlag = CommandCache.CommandState.CsDealUpload;
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
					}
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报插播消息,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报插播消息,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报插播消息,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_UNKNOWERROR)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报插播消息,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报插播消息,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
			}
		}
		/// <summary>
		/// Handles the player's reply to an inserted project. It only logs and alarms; unlike the
		/// other insert and stop handlers, it does not look up the command cache or send a result
		/// to the server.
		/// </summary>
		private void ClientInsertProjectDeal(ProtocolReceiveBase pb)
		{
			InsertProjectResp resp = pb as InsertProjectResp;

			if (resp == null)
				return;

			string msg = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
					resp.Tid, resp.ScreenCode, resp.PipeName, "收到客户端插播节目回包,返回码:" + resp.ReturnCode);
			GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, msg);
            MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Alarm, msg);
		}
		/// <summary>
		/// Handles the player's reply to stopping an inserted project. It follows the start-play
		/// flow with cache key 1012, marking the cached command and uploading the outcome.
		/// </summary>
		private void ClientStopInsertProjectDeal(ProtocolReceiveBase pb)
		{
			StopInsertProjectResp resp = pb as StopInsertProjectResp;

			if (resp == null)
				return;

			string msg = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
					resp.Tid, resp.ScreenCode, resp.PipeName, "收到客户端停止插播节目,返回码:" + resp.ReturnCode);
			GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, msg);
            MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Alarm, msg);

			//查找指令的ID索引      			
            int cid = GetCommandCid(resp.Tid);
            if (cid <= 0) return;
            
            CommandCache.CommandInfoEx infoEx = GlobeInstances.CommandCacheInstance().GetCommand(cid);

			if (infoEx == null) return;

			CommandCache.CommandInfo info = infoEx.FindLast();

			if (info != null)
			{
				info.SendToPlayer = 3; 
				info.DealFlag = CommandCache.CommandState.CsDealUnUpLoad;

				//上报这条指令处理成
				InstructionsResultsUpReq req = new InstructionsResultsUpReq();
				req.WaitingCount = 0;
				req.SeqNo = info.Id;
				// A ReturnCode of 0 is the only value reported as success.
				req.ExecCode = resp.ReturnCode == 0 ? ConstDef.COMMAND_SUCESS_STATE : ConstDef.COMMAND_FAIL_STATE;
				req.ExecMsg = "播放器停止插播节目返回";

				ProtocolRespBase pbBase = null;
				//发送上报指令处理结果
				int tRet = HttpRequestService.ReqHttpXmlPack(req, ref pbBase);

				if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_OK)
				{
					InstructionsResultsUpResp subResp = pbBase as InstructionsResultsUpResp;
					if (subResp == null)
					{
						string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
							req.Tid, tRet, "上报停止插播节目,错误的包类型,指令ID" + info.Id.ToString());
						GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
					}
					else
					{
						string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
							req.Tid, tRet, "上报停止插播节目,指令ID" + info.Id.ToString() + "返回码" + subResp.RespCode);
						GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                        if (subResp.RespCode == ServerResponseCode.SUCCESS) info.DealFlag = CommandCache.CommandState.CsDealUpload;
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
					}
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止插播节目,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止插播节目,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止插播节目,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_UNKNOWERROR)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止插播节目,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止插播节目,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
			}
		}
		/// <summary>
		/// Handles the player's reply to stopping an inserted message. It follows the start-play
		/// flow with cache key 1013.
		/// </summary>
		private void ClientStopInsertMsgDeal(ProtocolReceiveBase pb)
		{
			StopInsertMsgResp resp = pb as StopInsertMsgResp;

			if (resp == null)
				return;

			string msg = string.Format("Tid:{0},屏幕编号:{1},管道名:{2},详细信息:{3}",
					resp.Tid, resp.ScreenCode, resp.PipeName, "收到客户端停止插播消息,返回码:" + resp.ReturnCode);
			GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelInfo, msg);
            MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Alarm, msg);

			//查找指令的ID索引      			
            int cid = GetCommandCid(resp.Tid);
            if (cid <= 0) return;
            
            CommandCache.CommandInfoEx infoEx = GlobeInstances.CommandCacheInstance().GetCommand(cid);

			if (infoEx == null) return;

			CommandCache.CommandInfo info = infoEx.FindLast();

			if (info != null)
			{
				info.SendToPlayer = 3; 
				info.DealFlag = CommandCache.CommandState.CsDealUnUpLoad;

				//上报这条指令处理成
				InstructionsResultsUpReq req = new InstructionsResultsUpReq();
				req.WaitingCount = 0;
				req.SeqNo = info.Id;
				req.ExecCode = resp.ReturnCode == 0 ? ConstDef.COMMAND_SUCESS_STATE : ConstDef.COMMAND_FAIL_STATE;
				req.ExecMsg = "播放器停止插播消息返回";

				ProtocolRespBase pbBase = null;
				//发送上报指令处理结果
				int tRet = HttpRequestService.ReqHttpXmlPack(req, ref pbBase);

				if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_OK)
				{
					InstructionsResultsUpResp subResp = pbBase as InstructionsResultsUpResp;
					if (subResp == null)
					{
						string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
							req.Tid, tRet, "上报停止插播消息,错误的包类型,指令ID" + info.Id.ToString());
						GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
					}
					else
					{
						string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
							req.Tid, tRet, "上报停止插播消息,指令ID" + info.Id.ToString() + "返回码" + subResp.RespCode);
						GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                        // Failures of the upload, including a wrong reply type, leave DealFlag at
                        // CsDealUnUpLoad.
                        if (subResp.RespCode == ServerResponseCode.SUCCESS) info.DealFlag = CommandCache.CommandState.CsDealUpload;
                        MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
					}
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_DISCONNECT)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止插播消息,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_TIDNOTFIND)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止插播消息,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_XMLERROR)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止插播消息,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else if (tRet == ConstDef.SERVER_HTTPREQ_RETURN_UNKNOWERROR)
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止插播消息,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
				else
				{
					string templateMsg = string.Format("TID:{0},请求返回:{1},详细说明:{2}",
						req.Tid, tRet, "上报停止插播消息,指令ID" + info.Id.ToString());
					GlobeInstances.LoggerInstance().WriteLog(LogLevel.LevelDebug, templateMsg);
                    MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Error, templateMsg);
				}
			}
		}

        /// <summary>
        /// Handles a request the player initiates rather than a reply to a server command, so
        /// nothing is looked up in the command cache and nothing is reported to the server.
        /// </summary>
        private void ClientCmdDeal(ProtocolReceiveBase pb)
        {
            CmdResp resp = pb as CmdResp;
            if (resp == null)
                return;

            int type = resp.MsgType;
            string msg = resp.MsgInfo;
            // Only MsgType 1 has an effect; every other type is accepted and ignored.
            if (type == 1)
            {
                // The Refresh level carries no text; it signals the UI to refresh, and MsgInfo is
                // not passed along.
                MessageInfoClass.PostSelfMessage(MessageInfoClass.LogLevel.Refresh, string.Empty);
            }
        }
	}
}
