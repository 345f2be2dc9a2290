-- Stand-in for the application server's database: schema, captions (column comments) and the
-- rows a fresh install needs. Loaded once by stubs/start-services.sh.

create table sys_user (
    user_id int4 primary key,
    user_login varchar(32) not null unique,
    user_name varchar(64) not null,
    password varchar(64) not null
);
comment on column sys_user.user_id is '用户编号';
comment on column sys_user.user_login is '登录名';
comment on column sys_user.user_name is '用户名';
comment on column sys_user.password is '密码';

create table sys_info (
    name varchar(32) primary key,
    value varchar(256)
);
comment on column sys_info.name is '名称';
comment on column sys_info.value is '值';

create table sys_selection (
    sel_name varchar(32) not null,
    item_code varchar(32) not null,
    item_name varchar(64) not null,
    primary key (sel_name, item_code)
);
comment on column sys_selection.sel_name is '选项名';
comment on column sys_selection.item_code is '代码';
comment on column sys_selection.item_name is '名称';

create table unit (
    unit_code varchar(16) primary key,
    unit_name varchar(32) not null
);
comment on column unit.unit_code is '单位编码';
comment on column unit.unit_name is '单位名称';

create table food_type (
    type_code varchar(16) primary key,
    type_name varchar(32) not null
);
comment on column food_type.type_code is '类别编码';
comment on column food_type.type_name is '类别名称';

create table menu_item (
    item_code varchar(16) primary key,
    item_name varchar(64) not null,
    item_type varchar(16) references food_type,
    unit varchar(16) references unit,
    price numeric(12,2) not null default 0,
    disc_flag int4 not null default 1
);
comment on column menu_item.item_code is '菜品编码';
comment on column menu_item.item_name is '菜品名称';
comment on column menu_item.item_type is '菜品类别';
comment on column menu_item.unit is '单位';
comment on column menu_item.price is '单价';
comment on column menu_item.disc_flag is '可打折';

create table comm_rmk (
    rmk_code varchar(16) primary key,
    rmk_text varchar(128) not null
);
comment on column comm_rmk.rmk_code is '备注编码';
comment on column comm_rmk.rmk_text is '备注内容';

create table cust_type (
    type_code varchar(16) primary key,
    type_name varchar(32) not null
);
comment on column cust_type.type_code is '分类编码';
comment on column cust_type.type_name is '分类名称';

create table customer (
    cust_id serial primary key,
    cust_name varchar(64),
    phone_num varchar(32) not null,
    cust_type varchar(16) references cust_type,
    remark varchar(128)
);
comment on column customer.cust_id is '客户编号';
comment on column customer.cust_name is '客户名称';
comment on column customer.phone_num is '电话号码';
comment on column customer.cust_type is '客户分类';
comment on column customer.remark is '备注';

create table cust_addr (
    addr_id serial primary key,
    cust_id int4 not null references customer on delete cascade,
    addr varchar(128) not null
);
comment on column cust_addr.addr_id is '地址编号';
comment on column cust_addr.cust_id is '客户编号';
comment on column cust_addr.addr is '地址';

create table in_order (
    order_code varchar(16) primary key,
    order_time timestamp not null default now(),
    status int4 not null default 0,
    amount_all numeric(12,2) not null default 0,
    amount_nd numeric(12,2) not null default 0,
    amount numeric(12,2) not null default 0,
    discount numeric(12,2) not null default 0,
    remark varchar(128)
);
comment on column in_order.order_code is '单号';
comment on column in_order.order_time is '下单时间';
comment on column in_order.status is '状态';
comment on column in_order.amount_all is '合计金额';
comment on column in_order.amount_nd is '不打折金额';
comment on column in_order.amount is '实收金额';
comment on column in_order.discount is '折扣金额';
comment on column in_order.remark is '备注';

create table ino_item (
    item_id serial primary key,
    order_code varchar(16) not null references in_order on delete cascade,
    food_code varchar(16) not null references menu_item,
    unit varchar(16),
    price numeric(12,2) not null default 0,
    quantity numeric(12,2) not null default 0,
    amount numeric(12,2) not null default 0,
    remark varchar(128)
);
comment on column ino_item.item_id is '明细编号';
comment on column ino_item.order_code is '单号';
comment on column ino_item.food_code is '菜品';
comment on column ino_item.unit is '单位';
comment on column ino_item.price is '单价';
comment on column ino_item.quantity is '数量';
comment on column ino_item.amount is '金额';
comment on column ino_item.remark is '备注';

create table out_order (
    order_code varchar(16) primary key,
    order_time timestamp not null default now(),
    status int4 not null default 0,
    cust_id int4 references customer,
    phone_num varchar(32),
    address int4,
    amount_all numeric(12,2) not null default 0,
    amount_nd numeric(12,2) not null default 0,
    amount numeric(12,2) not null default 0,
    discount numeric(12,2) not null default 0,
    remark varchar(128)
);
comment on column out_order.order_code is '单号';
comment on column out_order.order_time is '下单时间';
comment on column out_order.status is '状态';
comment on column out_order.cust_id is '客户';
comment on column out_order.phone_num is '电话号码';
comment on column out_order.address is '送餐地址';
comment on column out_order.amount_all is '合计金额';
comment on column out_order.amount_nd is '不打折金额';
comment on column out_order.amount is '应收金额';
comment on column out_order.discount is '折扣金额';
comment on column out_order.remark is '备注';

create table outo_item (
    item_id serial primary key,
    order_code varchar(16) not null references out_order on delete cascade,
    food_code varchar(16) not null references menu_item,
    unit varchar(16),
    price numeric(12,2) not null default 0,
    quantity numeric(12,2) not null default 0,
    amount numeric(12,2) not null default 0,
    remark varchar(128)
);
comment on column outo_item.item_id is '明细编号';
comment on column outo_item.order_code is '单号';
comment on column outo_item.food_code is '菜品';
comment on column outo_item.unit is '单位';
comment on column outo_item.price is '单价';
comment on column outo_item.quantity is '数量';
comment on column outo_item.amount is '金额';
comment on column outo_item.remark is '备注';

create table cash_line (
    line_id serial primary key,
    line_time timestamp not null default now(),
    line_type varchar(16) not null,
    bill_type varchar(16),
    bill_code varchar(16),
    amt_ys numeric(12,2) not null default 0,
    amt_ss numeric(12,2) not null default 0,
    amt_sk numeric(12,2) not null default 0,
    amt_zk numeric(12,2) not null default 0,
    amt_zl numeric(12,2) not null default 0
);
comment on column cash_line.line_id is '流水号';
comment on column cash_line.line_time is '时间';
comment on column cash_line.line_type is '类型';
comment on column cash_line.bill_type is '单据类型';
comment on column cash_line.bill_code is '单号';
comment on column cash_line.amt_ys is '应收';
comment on column cash_line.amt_ss is '实收';
comment on column cash_line.amt_sk is '收款';
comment on column cash_line.amt_zk is '折扣';
comment on column cash_line.amt_zl is '找零';

create table called (
    call_id serial primary key,
    call_time timestamp not null default now(),
    phone_num varchar(32) not null
);
comment on column called.call_id is '编号';
comment on column called.call_time is '来电时间';
comment on column called.phone_num is '电话号码';

create table print_format (
    fmt_name varchar(64) primary key,
    fmt_cont varchar not null
);
comment on column print_format.fmt_name is '格式名称';
comment on column print_format.fmt_cont is '格式内容';

-- Daily totals: paid in-store orders (status 2) and approved takeout orders (status 1).
create view statistics as
select d.stat_date,
    coalesce(i.cnt, 0)::int4 as in_count,
    coalesce(i.amt, 0)::numeric(12,2) as in_amount,
    coalesce(o.cnt, 0)::int4 as out_count,
    coalesce(o.amt, 0)::numeric(12,2) as out_amount,
    (coalesce(i.amt, 0) + coalesce(o.amt, 0))::numeric(12,2) as total_amount
from (select to_char(order_time, 'YYYY-MM-DD')::varchar as stat_date from in_order where status = 2
      union select to_char(order_time, 'YYYY-MM-DD') from out_order where status = 1) d
left join (select to_char(order_time, 'YYYY-MM-DD') as stat_date, count(*) as cnt, sum(amount) as amt
           from in_order where status = 2 group by 1) i on i.stat_date = d.stat_date
left join (select to_char(order_time, 'YYYY-MM-DD') as stat_date, count(*) as cnt, sum(amount) as amt
           from out_order where status = 1 group by 1) o on o.stat_date = d.stat_date;
comment on column statistics.stat_date is '日期';
comment on column statistics.in_count is '店内单数';
comment on column statistics.in_amount is '店内金额';
comment on column statistics.out_count is '外卖单数';
comment on column statistics.out_amount is '外卖金额';
comment on column statistics.total_amount is '合计金额';

-- Seed rows.
insert into sys_user values (1, 'admin', '系统管理员', '21232f297a57a5a743894a0e4a801fc3');
insert into sys_info values ('soft_ver', '1.0'), ('db_ver', '1'), ('lic_num', 'N/A'),
    ('lic_usr', 'N/A'), ('usr_corp', 'N/A');
insert into sys_selection values
    ('disc_flag', '0', '否'), ('disc_flag', '1', '是'),
    ('order_status', '0', '初始'), ('order_status', '1', '已审核'),
    ('order_status', '2', '已收款'), ('order_status', '9', '作废');
insert into print_format values ('in_order.fmt',
'[head]
          店内订单
单号：{order_code}
时间：{order_time}
--------------------------------
菜品            单价  数量   金额
[body]
{food_code.text,-14}{price,6}{quantity,6}{amount,7}
[tail]
--------------------------------
合计：{amount_all}
折扣：{discount}
实收：{amount}
备注：{remark}
');
