-- PostgreSQL stand-in for the original SQL Server database: the tables, views and isnull() that the layer's SQL reads as written.
create function isnull(anyelement, anyelement) returns anyelement as 'select coalesce($1, $2)' language sql immutable;

create table t_sys_user (id uuid primary key, username varchar(50), password varchar(50), email varchar(100), is_expire int);
create table t_sys_token (id uuid primary key, token varchar(100), user_name varchar(50), is_expire varchar(1));
create table t_sys_role (id uuid primary key, role_name varchar(50));
create table t_sys_function (id uuid primary key, function_name varchar(50), url varchar(200), is_menu varchar(1), sort int);
create table t_sys_user_role (user_id uuid, role_id uuid);
create table t_sys_role_function (role_id uuid, function_id uuid, operate_range_type varchar(10), define_condition varchar(500), dept_range varchar(500));
create table t_set_entity (id uuid primary key, entity_name varchar(50), dept_field varchar(50), user_field varchar(50));
create table t_sys_user_login_log (id uuid primary key default gen_random_uuid(), username varchar(50), ip varchar(50), login_time timestamp, message varchar(500));
create table t_sys_data_log (id uuid primary key, action varchar(50), add_user uuid, json_data text, entity varchar(50), add_time timestamp);
create table t_sys_role_log (id uuid primary key, action varchar(50), add_user uuid, role_message varchar(500), entity varchar(50), add_time timestamp);

create view v_sys_user_role as
    select r.*, ur.user_id from t_sys_role r join t_sys_user_role ur on ur.role_id = r.id;
create view v_sys_function as
    select distinct f.*, ur.user_id, f.id as function_id from t_sys_function f
    join t_sys_role_function rf on rf.function_id = f.id join t_sys_user_role ur on ur.role_id = rf.role_id;
create view V_SysFunction as
    select v.*, v.user_id as UserID, v.function_id as functionId from v_sys_function v;
create view v_sys_user_function_dataright as
    select ur.user_id, rf.function_id, rf.operate_range_type, rf.define_condition, rf.dept_range
    from t_sys_user_role ur join t_sys_role_function rf on rf.role_id = ur.role_id;
create view TableInfoStruc as
    select table_name::varchar as TableName, column_name::varchar as ColName
    from information_schema.columns where table_schema = current_schema();
