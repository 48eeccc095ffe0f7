/*
 * Typed client for the file server: each public method joins the host given to the constructor
 * with one route from ApiRoutePath, posts through RestClientHelper and returns the reply wrapped
 * in FileServerRessult. getToken is posted with no token header. Each other method forwards the
 * caller's headerToken, which RestClientHelper sends as a "token" header when it is not blank. The
 * two uploadFile overloads flatten the request object into form fields and attach the file, and
 * they are the only methods that take a CancellationToken; the rest hand their request object to
 * PostApiResultAsync. No method inspects code or success, and exceptions from the client propagate
 * to the caller.
 */
using BRARENEX.Framework.FileServerWebHelper.Model;
using BRARENEX.Framework.FileServerWebHelper.Model.ReqParams;
using BRARENEX.Framework.FileServerWebHelper.Model.ResObj;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BRARENEX.Framework.FileServerWebHelper
{
    public class WebHelper
    {
        /// <summary>
        /// Static, so each new WebHelper replaces the client that every instance, older ones
        /// included, uses from then on. Only _webhost is per instance.
        /// </summary>
        private static RestClientHelper _restClient;
        
        /// <summary>
        /// Holds the host with trailing slashes trimmed, and every route is appended to it.
        /// </summary>
        private string _webhost = "";
        public WebHelper(string webhost)
        {
            _webhost = webhost.EndsWith("/") ? webhost.TrimEnd('/') : webhost;
            // The client receives webhost as given, untrimmed, while requests use the full URLs
            // built from _webhost.
            _restClient = new RestClientHelper(webhost);
        }

        #region AUTH

        #region 获取accessToken
        /// <summary>
        /// 获取accessToken
        /// </summary>
        /// <param name="req">账号</param>
        /// <returns></returns>
        public async Task<FileServerRessult<getTokenRes>> getToken(getTokenReq req)
        {
            var url = _webhost + ApiRoutePath.getToken;
            // The empty token means no token header goes out, and this is the only call that sends
            // none.
            var result = await _restClient.PostApiResultAsync<getTokenRes>(url, req, "");
            return result;
        }
        #endregion 获取accessToken

        #endregion

        #region FILEREL

        /// <summary>
        /// 创建附件列表
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<createFileListRes>> createFileList(createFileListReq req, string headerToken)
        {
            var url = _webhost + ApiRoutePath.createFileList;

            // req goes out as the request object and headerToken, if not blank, as the token
            // header. The other non-upload calls below follow this same shape.
            var result = await _restClient.PostApiResultAsync<createFileListRes>(url, req, headerToken);
            return result;
        }

        /// <summary>
        /// 将附件列表与业务数据创建关联
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<incorporateFileListRes>> incorporateFileList(incorporateFileListReq req, string headerToken)
        {
            var url = _webhost + ApiRoutePath.incorporateFileList;

            var result = await _restClient.PostApiResultAsync<incorporateFileListRes>(url, req, headerToken);
            return result;
        }
        #endregion

        #region UPLOAD
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="req"></param>
        /// <param name="filePath">路径</param>
        /// <param name="headerToken"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<uploadFileRes>> uploadFile(uploadFileReq req, string filePath, string headerToken,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var url = _webhost + ApiRoutePath.uploadFile;
            // Unlike the other calls, req is flattened into form fields, one per public property.
            // A null req gives no fields and the upload still goes out.
            var parameters = CommonUtil.ClassToParameters(req);

            // The cancellation token is passed through to RestClientHelper, where a cancellable
            // token lifts the 500 s timeout.
            var result = await _restClient.UploadFile<FileServerRessult<uploadFileRes>>(url, filePath, parameters, headerToken, cancellationToken);

            return result;
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="req"></param>
        /// <param name="filebytes">二进制数据</param>
        /// <param name="headerToken"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<uploadFileRes>> uploadFile(uploadFileReq req, byte[] filebytes, string headerToken, 
            CancellationToken cancellationToken = default(CancellationToken))
        {
            var url = _webhost + ApiRoutePath.uploadFile;
            var parameters = CommonUtil.ClassToParameters(req);

            // req.fileName becomes the part's file name, so here, unlike the path overload, a null
            // req throws NullReferenceException before any request is made.
            var result = await _restClient.UploadFile<FileServerRessult<uploadFileRes>>(url, req.fileName, filebytes, parameters, headerToken, cancellationToken);

            return result;
        }
        #endregion UPLOAD

        #region LISTFILE
        /// <summary>
        /// 获取附件信息
        /// </summary>
        /// <param name="req">附件ID</param>
        /// <param name="headerToken">accesstoken</param>
        /// <returns></returns>
        public async Task<FileServerRessult<uploadFileRes>> getFileById(getFileByIdReq req, string headerToken)
        {

            var url = _webhost + ApiRoutePath.getFileById;

            // The payload is read as uploadFileRes, the same type copyFileById and copyFileByMd5
            // return.
            var result = await _restClient.PostApiResultAsync<uploadFileRes>(url, req, headerToken);
            return result;

        }
        /// <summary>
        /// 通过fileId获取图片信息
        /// </summary>
        /// <param name="req"></param>
        /// <param name="headerToken"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<getFileExifByIdRes>> getFileExifById(getFileExifByIdReq req, string headerToken)
        {

            var url = _webhost + ApiRoutePath.getFileExifById;

            // data holds a getFileExifByIdRes whose tag values are all strings.
            var result = await _restClient.PostApiResultAsync<getFileExifByIdRes>(url, req, headerToken);
            return result;

        }

        /// <summary>
        /// 通过fileId获取图片缩略图信息
        /// </summary>
        /// <param name="req"></param>
        /// <param name="headerToken"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<List<getThumbnailByIdRes>>> getThumbnailById(getThumbnailByIdReq req, string headerToken)
        {

            var url = _webhost + ApiRoutePath.getThumbnailById;

            // The reply's data is a list, one getThumbnailByIdRes per entry the server sends.
            var result = await _restClient.PostApiResultAsync<List<getThumbnailByIdRes>>(url, req, headerToken);
            return result;

        }

        /// <summary>
        /// 获取文件列表的附件信息
        /// </summary>
        /// <param name="req"></param>
        /// <param name="headerToken">accesstoken</param>
        /// <returns></returns>
        public async Task<FileServerRessult<uploadFilePager>> getFileByListNo(getFileByListNoReq req, string headerToken)
        {

            var url = _webhost + ApiRoutePath.getFileByListNo;

            // data is read as uploadFilePager rather than a bare list.
            var result = await _restClient.PostApiResultAsync<uploadFilePager>(url, req, headerToken);
            return result;

        }

        /// <summary>
        /// 通过listno、key查询文件
        /// </summary>
        /// <param name="req"></param>
        /// <param name="headerToken"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<List<uploadFileRes>>> getFileByKey(getFileByKeyReq req, string headerToken)
        {

            var url = _webhost + ApiRoutePath.getFileByKey;

            // Returns a list of uploadFileRes rather than a single file.
            var result = await _restClient.PostApiResultAsync<List<uploadFileRes>>(url, req, headerToken);
            return result;

        }
        /// <summary>
        /// 检查文件是否可被秒传
        /// </summary>
        /// <param name="req"></param>
        /// <param name="headerToken">accesstoken</param>
        /// <returns></returns>
        public async Task<FileServerRessult<checkFileRes>> checkFile(checkFileReq req, string headerToken)
        {

            var url = _webhost + ApiRoutePath.checkFile;

            var result = await _restClient.PostApiResultAsync<checkFileRes>(url, req, headerToken);
            return result;

        }
        /// <summary>
        /// 通过fileId拷贝文件
        /// </summary>
        /// <param name="req"></param>
        /// <param name="headerToken"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<uploadFileRes>> copyFileById(copyFileByIdReq req, string headerToken)
        {

            var url = _webhost + ApiRoutePath.copyFileById;

            var result = await _restClient.PostApiResultAsync<uploadFileRes>(url, req, headerToken);
            return result;

        }
        /// <summary>
        /// 通过MD5拷贝文件
        /// </summary>
        /// <param name="req"></param>
        /// <param name="headerToken"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<uploadFileRes>> copyFileByMd5(copyFileByMd5Req req, string headerToken)
        {

            // Same call shape as copyFileById; only the route and request type differ.
            var url = _webhost + ApiRoutePath.copyFileByMd5;

            var result = await _restClient.PostApiResultAsync<uploadFileRes>(url, req, headerToken);
            return result;

        }
        #endregion LISTFILE

        #region DEALFILE
        /// <summary>
        /// 通过fileid修改文件状态
        /// </summary>
        /// <param name="req"></param>
        /// <param name="headerToken"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<List<sonFile>>> updateStateByIds(List<updateStateByIdsReq> req, string headerToken)
        {
            var url = _webhost + ApiRoutePath.updateStateByIds;

            // All the updates in the list go out in one request.
            var result = await _restClient.PostApiResultAsync<List<sonFile>>(url, req, headerToken);
            return result;
        }

        /// <summary>
        /// 通过listNo修改文件状态
        /// </summary>
        /// <param name="req"></param>
        /// <param name="headerToken"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<List<sonFile>>> updateStateByListNo(updateStateByListNo req, string headerToken)
        {
            var url = _webhost + ApiRoutePath.updateStateByListNo;

            var result = await _restClient.PostApiResultAsync<List<sonFile>>(url, req, headerToken);
            return result;
        }

        /// <summary>
        /// 通过fileid修改文件所在的文件夹的状态
        /// </summary>
        /// <param name="req"></param>
        /// <param name="headerToken"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<List<sonFile>>> synchStateByIds(synchStateByIdsReq req, string headerToken)
        {
            var url = _webhost + ApiRoutePath.synchStateByIds;

            var result = await _restClient.PostApiResultAsync<List<sonFile>>(url, req, headerToken);
            return result;
        }

        /// <summary>
        /// 通过listNo修改文件所在的文件夹的状态
        /// </summary>
        /// <param name="req"></param>
        /// <param name="headerToken"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<List<sonFile>>> synchStateByListNo(synchStateByListNoReq req, string headerToken)
        {
            var url = _webhost + ApiRoutePath.synchStateByListNo;

            var result = await _restClient.PostApiResultAsync<List<sonFile>>(url, req, headerToken);
            return result;
        }

        /// <summary>
        /// 通过fileId批量获取附件
        /// </summary>
        /// <param name="req"></param>
        /// <param name="headerToken"></param>
        /// <returns></returns>
        public async Task<FileServerRessult<List<uploadFileRes>>> getFileByIdS(List<string> req, string headerToken)
        {
            var url = _webhost + ApiRoutePath.getFileByIdS;

            // A List<string> is not an IEnumerable<Parameter>, so this binds to the JSON overload
            // and the ids go out as a JSON array, e.g. ["1","2"].
            var result = await _restClient.PostApiResultAsync<List<uploadFileRes>>(url, req, headerToken);
            return result;
        }
        #endregion DEALFILE
    }
}
