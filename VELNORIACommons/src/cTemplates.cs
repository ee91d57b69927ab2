using VELNORIA.Utility;

namespace VELNORIA.Commons {
    #region 与模版系统相关的enum

    /// <summary>
    ///     短信提醒类型
    /// </summary>
    public enum AlertMessageType {
        /// <summary>
        ///     删户提示
        /// </summary>
        Account = 0,

        /// <summary>
        ///     公告提示
        /// </summary>
        Announce = 1,

        /// <summary>
        ///     信息反馈提示
        /// </summary>
        FeedBack = 2,

        /// <summary>
        ///     银行汇款提示
        /// </summary>
        BankRecharge = 3,

        /// <summary>
        ///     邮局汇款提示
        /// </summary>
        RemitRecharge = 4,

        /// <summary>
        ///     在线充值提示
        /// </summary>
        Transit = 5,

        /// <summary>
        ///     定单提示
        /// </summary>
        Order = 10,

        /// <summary>
        ///     发货提示
        /// </summary>
        SendOut = 11,

        /// <summary>
        ///     取货提示
        /// </summary>
        Fetch = 12
    }

    /// <summary>
    ///     自定义的汇款进帐状态
    /// </summary>
    public enum BankBillStatus {
        /// <summary>
        ///     已清帐
        /// </summary>
        Settled = 0,

        /// <summary>
        ///     退回
        /// </summary>
        Cancel = 1,

        /// <summary>
        ///     部分清帐,等待用户确认
        /// </summary>
        PartSettled = 2
    }

    /// <summary>
    ///     银行回馈单类型的常数
    /// </summary>
    public enum BankBillType {
        /// <summary>
        ///     银行汇款充值单
        /// </summary>
        AccountBank = 0,

        /// <summary>
        ///     定单充值单
        /// </summary>
        Order = 1,

        /// <summary>
        ///     个人定单充值单
        /// </summary>
        PersonalOrder = 2
    }

    /// <summary>
    ///     银行卡充值的状态
    /// </summary>
    public enum BankRechargeStatus {
        /// <summary>
        ///     充值失败
        /// </summary>
        RechargeFalse = -1,

        /// <summary>
        ///     充值中等待处理
        /// </summary>
        InRecharge = 0,

        /// <summary>
        ///     充值成功
        /// </summary>
        RechargeSuccess = 1
    }

    /// <summary>
    ///     公用代码的类型
    /// </summary>
    public enum ComType {
        /// <summary>
        ///     结算方式
        /// </summary>
        SettleType = 1,

        /// <summary>
        ///     交易类型
        /// </summary>
        TradeType = 2,

        /// <summary>
        ///     银行卡充值的状态
        /// </summary>
        BankRechargeStatus = 4,

        /// <summary>
        ///     用户反馈类型
        /// </summary>
        FeedBackType = 5,

        /// <summary>
        ///     帐户类型
        /// </summary>
        AccountType = 10,

        /// <summary>
        ///     访问权限代码
        /// </summary>
        AccessRightCode = 12,

        /// <summary>
        ///     提示类型
        /// </summary>
        AlertType = 15,

        /// <summary>
        ///     个人定单状态
        /// </summary>
        PersonalOrderStatus = 19,

        /// <summary>
        ///     定单状态
        /// </summary>
        OrderStatus = 20,

        /// <summary>
        ///     发货单状态
        /// </summary>
        SendOutStatus = 21,

        /// <summary>
        ///     取货单状态
        /// </summary>
        FetchStatus = 22,

        /// <summary>
        /// Every ComType member has an explicit value, and the sequence has gaps (3, 6 to 9, 11,
        /// 13, 14, 16 to 18, 23 to 29 are unused). Adding or moving members therefore never shifts
        /// an existing code. A new member needs a number outside the ones already taken, and
        /// casting an unlisted integer to ComType still compiles and yields an unnamed value.
        /// </summary>
        GameClass = 30, //游戏类型

        /// <summary>
        ///     卡号状态
        /// </summary>
        CardNoStatus = 31
    }

    /// <summary>
    ///     个人定单支付方式
    /// </summary>
    public enum OrderSettleType {
        /// <summary>
        ///     扣除帐户资金
        /// </summary>
        DeductAccount = 0,

        /// <summary>
        ///     邮局汇款或银行转帐
        /// </summary>
        MailOrBankPost = 1,

        /// <summary>
        ///     招商银行在线支付
        /// </summary>
        ZhaoHangOnline = 2,

        /// <summary>
        ///     首信易在线支付
        /// </summary>
        CapitalBankOnline = 3,

        /// <summary>
        ///     VnetPayment在线支付
        /// </summary>
        VnetPayment = 4, //全动电子商务公司VnetPayment在线支付

        /// <summary>
        ///     工行
        /// </summary>
        GongHangOnline = 5,

        /// <summary>
        ///     建行
        /// </summary>
        JianHangOnline = 6,

        /// <summary>
        ///     易宝YeePay在线支付
        /// </summary>
        YeePayOnline = 7,

        /// <summary>
        ///     capitalBank在线支付
        /// </summary>
        CnCardOnline = 8, //capitalBank在线支付

        /// <summary>
        ///     UdPay电子通宝支付
        /// </summary>
        UdPayOnline = 9, //电子通宝支付

        /// <summary>
        ///     财付通在线支付
        /// </summary>
        TenPayOnline = 13,

        /// <summary>
        ///     快钱支付
        /// </summary>
        bill99Online = 14,

        /// <summary>
        ///     阿里巴巴支付宝支付
        /// </summary>
        AliPayOnline = 15,

        /// <summary>
        ///     移动短信
        /// </summary>
        CmcPay = 16,

        /// <summary>
        ///     联通短信
        /// </summary>
        UncPay = 17,

        /// <summary>
        ///     电信短信
        /// </summary>
        CtcPay = 18,

        /// <summary>
        ///     网通短信
        /// </summary>
        CncPay = 19
    }

    /// <summary>
    ///     在线充值状态
    /// </summary>
    public enum RechargeStatusType {
        /// <summary>
        ///     无效的
        /// </summary>
        Valid = -1,

        /// <summary>
        ///     成功
        /// </summary>
        Success = 0,

        /// <summary>
        ///     失败
        /// </summary>
        Failure = 1,

        /// <summary>
        ///     待处理
        /// </summary>
        WaitingDeal = 2,

        /// <summary>
        ///     强制成功
        /// </summary>
        ForceDeal = 3
    }

    /// <summary>
    ///     用户类型,注销/一般用户/渠道商
    /// </summary>
    public enum MemberType {
        NotMember = 1,

        /// <summary>
        ///     一般用户
        /// </summary>
        User = 1,

        /// <summary>
        ///     渠道商
        /// </summary>
        Station = 2
    }

    /// <summary>
    ///     自定义的发送汇款通知类型
    /// </summary>
    public enum VnetBillType {
        /// <summary>
        ///     银行转账
        /// </summary>
        AccountBank = 0,

        /// <summary>
        ///     定单充值
        /// </summary>
        Order = 1,

        /// <summary>
        ///     个人定单充值
        /// </summary>
        PersonalOrder = 2
    }

    /// <summary>
    ///     Summary description for TradeBillType.
    /// </summary>
    public enum TradeBillType {
        /// <summary>
        ///     未知的
        /// </summary>
        None = -100,

        /// <summary>
        ///     期初库存
        /// </summary>
        InStock = -1,

        /// <summary>
        ///     订货单
        /// </summary>
        Order = 0,

        /// <summary>
        ///     发货单
        /// </summary>
        SendOut = 1,

        /// <summary>
        ///     提货单
        /// </summary>
        Fetch = 2,

        /// <summary>
        ///     个人定单
        /// </summary>
        PersonalOrder = 3,

        /// <summary>
        ///     游戏充值
        /// </summary>
        GameRecharge = 8,

        /// <summary>
        ///     接待帐户收支
        /// </summary>
        TransitAccount = 9,

        /// <summary>
        ///     银行汇款进帐
        /// </summary>
        BankRecharge = 10,

        /// <summary>
        ///     邮局汇款进帐
        /// </summary>
        RemitRecharge = 11,

        /// <summary>
        ///     收藏状态
        /// </summary>
        Favorite = 100
    }

    /// <summary>
    ///     期限交易限制类型
    /// </summary>
    public enum TradeLimitType {
        /// <summary>
        ///     无限制
        /// </summary>
        NoLimit = -1,

        /// <summary>
        ///     日限制
        /// </summary>
        EveryDay = 1,

        /// <summary>
        ///     周限制
        /// </summary>
        EveryWeek = 2,

        /// <summary>
        ///     月限制
        /// </summary>
        EveryMonth = 3,

        /// <summary>
        ///     年限制
        /// </summary>
        EveryYear = 4
    }

    /// <summary>
    ///     虚拟帐户类型
    /// </summary>
    public enum VirtualAccount {
        /// <summary>
        ///     总部
        /// </summary>
        // 使用二进制 0 000 001
        HQ = 1,

        /// <summary>
        ///     省代理商
        /// </summary>
        // 0 000 010
        ProvinceAgent = 2,

        /// <summary>
        ///     城市代理商
        /// </summary>
        // 0 000 100
        CityAgent = 4,

        /// <summary>
        ///     经销商
        /// </summary>
        // 0 001 000
        Distributor = 8,

        /// <summary>
        ///     个人
        /// </summary>
        // 0 010 000
        Personal = 16,

        /// <summary>
        ///     非会员
        /// </summary>
        NotMember = 32
    }

    /// <summary>
    /// Values do not follow declaration order: end is 2 and cancel is 3. Code that sorts or
    /// compares states by their numeric value will place end before cancel, even though cancel is
    /// declared first. Any logic that treats a higher number as a later stage must use the numbers,
    /// not the listed order.
    /// </summary>
    public enum lodgeState {
        /// <summary>
        /// As the zero value, isnew is what default(lodgeState) and an unassigned lodgeState field
        /// hold. So any record whose state was never set reads as a new registration.
        /// </summary>
        isnew = 0, //新登记
        waitint = 1, //等待联系
        /// <summary>
        /// cancel keeps the value 3 while sitting above end. Swapping these lines is harmless, but
        /// renumbering either one changes what already-stored or already-compared values mean.
        /// </summary>
        cancel = 3, //取消登记
        end = 2 // 收到返款
    }

    #endregion
}
