namespace PCJobs.RabbitMq
{
    /// <summary>
    /// 消息队列枚举
    /// </summary>
    public enum MqQueueEnum
    {
        /// <summary>
        /// Values start at 1, so a default or unset 0 matches no queue action.
        /// </summary>
        origin = 1,//源文件处理
        zduploading = 2,//出修图转镜上传
        chuxiudownload = 3,//出修图下载
        jingxiuupload = 4,//精修图重新上传
        jingxiudownload = 5,//精修图下载
        plateImgDownload = 6,//套版图片下载
        plateImgUpload = 7,//套版图片上传
        webPageDownload = 8,//web图片下载
    }
}
